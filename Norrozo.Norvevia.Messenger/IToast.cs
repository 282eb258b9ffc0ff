namespace Norrozo.Norvevia.Messenger
{
    /// <summary>
    /// Shows a short message over the app; implemented by each head.
    /// </summary>
    public interface IToast
    {
        void LongAlert(string message);
    }
}
