namespace NorvoNia.Crm.Models
{
    /// <summary>
    /// Display priority of each kind of CRM item; lower is shown first (TabSpawn uses 4).
    /// </summary>
    public static class ContentTypes
    {
        public const int PopUp = 1;
        public const int Notification = 2;
        public const int News = 3;
    }
}
