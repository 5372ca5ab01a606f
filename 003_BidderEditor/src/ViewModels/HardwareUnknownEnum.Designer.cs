namespace BidderEditor.ViewModels {
    public enum HardwareUnknownEnum {
        EmptyString = 1,
        MessageString = 2,
        Exception = 3,
    }
}
