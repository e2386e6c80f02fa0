namespace BridgeApp.Resources.Values {
    
    public partial class Dimensions {
        
        public const int InterfaceMarginMedium = 16;
        
        public const int InterfaceMarginWide = 24;
    }
}
