/*
 * Identifies the application's pages, one member per page.
 */
namespace NorvoNia
{
    public enum NorvoNiaPageEnum
    {
        LoginPage,
        SettingPage,
        UserPage,
        MainPage,
        StatisticsPage,
        NotificationsPage
    }
}
