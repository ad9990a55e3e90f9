/*
 * Groups a result code, remaining counters, billing type, cash amount and two status flags as
 * plain public fields.
 */
namespace RFLauncher
{
    public struct SirinUserData
    {
        public uint m_byResult;
        public uint m_dwBanRemain;
        public uint m_dwChatLockRemain;
        public byte m_byBillingType;
        public uint m_dwBillingRemain;
        public uint m_dwPremiumRemain;
        public uint m_dwCashCoin;
        public bool m_n2FAStatus;
        public bool m_nIsCaptured;
    }
}
