using Norrozo.Norvevia.Common;
using SQLite;

namespace Norrozo.Norvevia.Messenger
{
    /// <summary>
    /// What the platform head tells about the device; implemented by each head.
    /// </summary>
    public interface IClientInfo
    {
        MessengerClientType ClientType { get; }

        SQLiteAsyncConnection Connection { get; }

        string Version { get; }

        void OpenSettings();
    }
}
