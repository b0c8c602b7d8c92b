/*
 * Button sets a message box can show; the purchase dialogs use YesNo.
 */
namespace com.brilavan.diggersmap
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNo = 2,
        YesNoCancel = 3,
    }
}
