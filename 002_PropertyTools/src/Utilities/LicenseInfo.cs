/*
 * The outcome of one licence check, as LicenseHelper builds it: the verified fields of a .lic file
 * and the state its dates give. A new LicenseInfo() is the Invalid result of a failed check.
 */
namespace PropertyTools.Utilities
{
    public enum LicenseState
    {
        Invalid,
        Active,
        /// <summary>Past valid_until; shown as "Expired".</summary>
        Grace
    }

    /// <summary>The feature tier that follows from the loaded licence.</summary>
    public enum AddonWorkingState
    {
        Freeware,
        Donation,
        Reseller,
        Licensed
    }

    public sealed class LicenseInfo
    {
        /// <summary>No licence: State is Invalid, dates are default (absent), no modules.</summary>
        public LicenseInfo()
        {
        }

        public LicenseInfo(string licenseId, string customer, DateTime validFrom, DateTime validUntil, int maxSeats,
                           string[] modules, string signerId, string keyId, LicenseState state, int maxInventorYear)
        {
            LicenseId = licenseId;
            Customer = customer;
            ValidFrom = validFrom;
            ValidUntil = validUntil;
            MaxSeats = maxSeats;
            Modules = modules ?? Array.Empty<string>();
            SignerId = signerId;
            KeyId = keyId;
            State = state;
            MaxInventorYear = maxInventorYear;
        }

        public string LicenseId { get; } = string.Empty;
        public string Customer { get; } = string.Empty;
        public DateTime ValidFrom { get; }
        public DateTime ValidUntil { get; }
        public int MaxSeats { get; }
        public IReadOnlyList<string> Modules { get; } = Array.Empty<string>();
        public string SignerId { get; } = string.Empty;
        public string KeyId { get; } = string.Empty;
        public LicenseState State { get; } = LicenseState.Invalid;
        public int MaxInventorYear { get; }

        /// <summary>True once valid_until has passed (the Grace state).</summary>
        public bool IsExpired => State == LicenseState.Grace;
    }
}
