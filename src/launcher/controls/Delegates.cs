/*
 * Delegate shapes for events carrying text, nothing, or registration data.
 */
namespace RFLauncher.controls
{
    public delegate void StringEventHandler(string text);
    public delegate void NullEventHandler();
    public delegate void OnRegisterClickedEvent(LoginData data);
}
