namespace BridgeApp.Model
{
    /// <summary>
    /// One catalogue attribute (show value) of a product, read from the PIM service; type is the show value's name
    /// </summary>
    public class ResultSV : BaseModel
    {
        public string type { get; set; }

        public string identifier { get; set; }

        public string value { get; set; }
    }
}
