/*
 * Holds the session's account state in one shared object reached through Instance. That state
 * covers ban, chat-lock, premium and billing counters, the cash balance, the capture and
 * two-factor flags, and the remembered username. Every property only wraps its field, except the
 * two-factor flag, whose setter notifies subscribers.
 */
namespace RFLauncher.utility
{
    public sealed class UserData
    {
        private static UserData instance = null;
        private static readonly object padlock = new object();
        private uint m_dwBanRemain;
        private uint m_dwChatLockRemain;
        private byte m_byBillingType;
        private uint m_dwBillingRemain;
        private uint m_dwPremiumRemain;
        private uint m_dwCashCoin;
        private bool m_n2FAStatus;
        private bool m_nIsCaptured;

        private string username;
        private bool rememberMe;

        public UserData()
        {

        }
        /// <summary>
        /// Creates the shared object on first access, and the lock stops two threads from each
        /// creating one. Objects built with the public constructor are separate from it.
        /// </summary>
        public static UserData Instance
        {
            get
            {
                lock (padlock)
                {
                    return instance ?? (instance = new UserData());
                }
            }
        }

        public uint BanRemaining { get => m_dwBanRemain; set => m_dwBanRemain = value; }
        public uint ChatLockRemaining { get => m_dwChatLockRemain; set => m_dwChatLockRemain = value;}
        public uint PremiumRemaining { get => m_dwPremiumRemain; set => m_dwPremiumRemain = value; }
        public bool IsCaptured { get => m_nIsCaptured; set => m_nIsCaptured = value;}
        public uint CashShopBalance { get => m_dwCashCoin; set => m_dwCashCoin = value;}
        public byte BillingType { get => m_byBillingType; set => m_byBillingType = value; }
        public uint BillingRemaining { get => m_dwBillingRemain; set => m_dwBillingRemain = value; }

        public delegate void On2FAStateChangedEvent();

        public event On2FAStateChangedEvent On2FAStateChanged;
        /// <summary>
        /// On2FAStateChanged fires on every assignment, even when the value is unchanged. It fires
        /// after the field is set, so handlers read the new value.
        /// </summary>
        public bool _2FAStatus
        {
            get { return m_n2FAStatus; }
            set
            {
                m_n2FAStatus = value;
                On2FAStateChanged?.Invoke();
            }
        }

        public bool RememberMe { get => rememberMe; set => rememberMe = value; }
        public string Username { get => username; set => username = value; }
    }
}
