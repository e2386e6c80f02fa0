namespace BridgeApp.Model
{
    public class Bridge
    {
        public string guid { get; set; }

        public string name { get; set; }

        public string mac { get; set; }
    }
}
