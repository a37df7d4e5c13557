/*
 * Holds the two dial protocols as shared instances, each with a name and a timeout; the private
 * constructor means callers compare these instances by reference.
 */
namespace NorvoNia.Vpn
{
    public class Protocol
    {
        public string Name { get; set; }
        public int Timeout { get; set; }

        public static Protocol IkeV2 = new Protocol("IkeV2",15000);
        public static Protocol L2Tp = new Protocol("L2Tp", -1);

        private Protocol(string name, int timeout)
        {
            this.Name = name;
            this.Timeout = timeout;
        }
    }
}
