/*
 * Finds signed .lic files in a config directory and an add-in directory, verifies each one's
 * Ed25519 signature over a canonical {license, signer} JSON payload against a built-in key table,
 * and keeps the best usable licence in static state. LoadLicense drives the flow: FindLicenseFiles
 * gathers candidates, ValidateLicense and ValidateLicenseCore parse and verify each one,
 * DetermineLicenseState turns its dates into a state, and a ranking picks one result, which
 * becomes LastLoadedLicense along with a diagnostic message. DetermineWorkingState,
 * DetermineEffectiveWorkingState and GetEffectiveModulesForRuntime then map that licence's modules
 * to a feature tier. SetInventorReleaseYear must run before LoadLicense for the max_inventor_year
 * cut-off to apply, because a year of 0 disables it. Separately, an install GUID and a trial start
 * date are read from and written to HKCU, and the date is kept equal in two registry locations.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;
using NSec.Cryptography;

namespace PropertyTools.Utilities
{
    // ─────────────────────────────────────────────
    //  Licence loader / validator  (F-3 / F-4)
    //
    //  Verfahren: Ed25519-Signatur
    //  Das Add-In enthält den PUBLIC Key (Verifikation).
    //  Der PRIVATE Key bleibt auf dem Sales-Rechner (Sign.ps1) und
    //  wird niemals ausgeliefert — damit kann niemand aus dem
    //  öffentlich verteilten Add-In eine .lic fälschen.
    //
    //  Der Canonicale Payload = JSON-PayloadElement + SignerElement
    //  (ohne die Signature-selbst), damit Signierer und Verifier
    //  byte-gleiche Bits hashen.
    //
    //  Mehrere Schlüssel-Generationen:
    //  - Sales11, Sales12, Sales13, Sales14.
    //  - Key-ID im Lizenz-JSON entscheidet, welcher Public Key rein gegriffen
    //    wird. Ältere .lic-Dateien (mit alter Key-ID) funktionieren
    //    weiterhin.
    // ─────────────────────────────────────────────
    public static class LicenseHelper
    {
        // ── Trusted-Keys: Key-ID → (SignerName, Public-Key-Bytes) ───────
        // Diese Liste muss synchron zu Generate-Keys-Sales*.ps1 gehalten werden.
        private static readonly Dictionary<string, (string Name, byte[] PublicKey)> s_trustedKeys =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["sales11-2026-01"] = ("Sales11", Convert.FromBase64String("q/DsQYFP07Yk/icuAhMW2uCSMA4o+xJ5IfRUe15tBkk=")),
                ["sales12-2026-01"] = ("Sales12", Convert.FromBase64String("VAJkGUVcCUVFs0MQ7Dg/BOz9IKsbJ/NQWy6XXI27k2k=")),
                ["sales13-2026-01"] = ("Sales13", Convert.FromBase64String("gmQYiuAWGrNJNSx08sstx9maRk4XM0pK10cljH6DnNQ=")),
                ["sales14-2026-01"] = ("Sales14", Convert.FromBase64String("YBKxKB3na7Nw+BP7BFHYFPqQMm5l2u36ewvSPlwURYY=")),
            };

        // Key-IDs, die als kompromittiert gelten — Kill-Switch
        // (Defense in Depth, zusätzlich zum Dictionary-Eintrag).
        private static readonly HashSet<string> s_revokedKeyIds = new(StringComparer.OrdinalIgnoreCase);

        // ── Diagnostik ───────────────────────────────
        private static LicenseInfo s_lastLoadedLicense = new LicenseInfo();
        /// <summary>
        /// Human-readable outcome of the most recent check. Each failing step in
        /// ValidateLicenseCore overwrites it, and LoadLicense overwrites it again at the end, so
        /// after a multi-file load it describes the selected licence or the final summary.
        /// </summary>
        private static string s_lastDiagnosticMsg = "License not yet checked.";
        /// <summary>
        /// Upper bound passed to BoundedTextReader.ReadFile, 256 × 1024 = 262,144 bytes per .lic
        /// file. A read that throws is logged and that candidate is skipped.
        /// </summary>
        private const int MaximumLicenseBytes = 256 * 1024;
        /// <summary>
        /// Once set, this value is reused for the rest of the process, even when it holds a
        /// transient fallback GUID.
        /// </summary>
        private static Guid? s_installId;
        /// <summary>
        /// Last trial start date seen or written. It is the fallback when a registry load fails,
        /// and WriteTrialStartDateToAllLocations sets it to the date it writes.
        /// </summary>
        private static DateTime? s_trialStartDate;
        // Welche Inventor-Release das Add-In gerade geladen hat.
        // Wird für MaxInventorYear-Prüfung gebraucht.
        private static int s_inventorReleaseYear;

        /// <summary>
        /// Stores the release year that ValidateLicenseCore compares against max_inventor_year.
        /// While it is 0 that comparison is skipped, so it has to be set before LoadLicense to take
        /// effect.
        /// </summary>
        internal static void SetInventorReleaseYear(int year)
        {
            s_inventorReleaseYear = year;
        }

        /// <summary>
        /// These names are matched case-insensitively against licence modules through
        /// ContainsModule, and they are also returned as runtime module names or display labels.
        /// </summary>
        internal const string FreewareModuleName = "Freeware";
        internal const string CoreModuleName = "Core";
        internal const string DonationModuleName = "Donation";
        internal const string ResellerModuleName = "Reseller";
        internal const string ILogicModuleName = "iLogic";
        internal const string HallgruppenModuleName = "Hallgruppen";
        public static LicenseInfo LastLoadedLicense => s_lastLoadedLicense;
        public static string LastDiagnosticMessage => s_lastDiagnosticMsg;

        /// <summary>
        /// Both feature flags recompute the tier from the stored licence on every read. Only
        /// Freeware is excluded, so an expired Core or Reseller licence, which maps to Donation or
        /// Reseller, still enables them.
        /// </summary>
        internal static bool AllowsCoreDarkMode => DetermineEffectiveWorkingState(s_lastLoadedLicense) != AddonWorkingState.Freeware;
        internal static bool AllowsHoverAndThickness => DetermineEffectiveWorkingState(s_lastLoadedLicense) != AddonWorkingState.Freeware;
        internal static bool HasExpiredCoreOrResellerLicense => IsExpiredPremium(s_lastLoadedLicense);

        /// <summary>
        /// A null licence, or one not flagged IsExpired, never counts as an expired premium
        /// licence. The module check ignores case.
        /// </summary>
        private static bool IsExpiredPremium(LicenseInfo lic)
        {
            if (lic == null || !lic.IsExpired) return false;
            return ContainsModule(lic.Modules, CoreModuleName) ||
                   ContainsModule(lic.Modules, ResellerModuleName);
        }

        /// <summary>
        /// Narrower than IsExpiredPremium: only the Reseller module counts, so an expired Core-only
        /// licence returns false.
        /// </summary>
        private static bool IsExpiredReseller(LicenseInfo lic)
        {
            return lic != null && lic.IsExpired && ContainsModule(lic.Modules, ResellerModuleName);
        }

        /// <summary>
        /// Unlike IsExpiredReseller, this ignores the expiry flag entirely.
        /// </summary>
        internal static bool IsResellerLicense(LicenseInfo lic)
            => lic != null && ContainsModule(lic.Modules, ResellerModuleName);

        /// <summary>
        /// Reseller is checked before Core, so a licence listing both reports Reseller. With
        /// neither, or with no loaded licence, the generic label Premium is returned.
        /// </summary>
        internal static string GetExpiredPremiumEntitlementName()
        {
            var lic = s_lastLoadedLicense;
            if (ContainsModule(lic?.Modules, ResellerModuleName)) return ResellerModuleName;
            if (ContainsModule(lic?.Modules, CoreModuleName)) return CoreModuleName;
            return "Premium";
        }

        internal static string GetWorkingStateDisplayLabel()
        {
            var lic = s_lastLoadedLicense;
            // Special case for an expired premium licence while the stored tier is Freeware. A
            // licence listing Core is labelled "Core (expired)", and an expired Reseller-only
            // licence falls back to the Freeware label.
            if (CurrentWorkingState == AddonWorkingState.Freeware && IsExpiredPremium(lic))
            {
                return ContainsModule(lic.Modules, CoreModuleName) ? CoreModuleName + " (expired)" : FreewareModuleName;
            }

            // Maps the tier stored by the last DetermineWorkingState call rather than recomputing
            // it, so the label only reflects a licence once that method has run. Unknown enum
            // values fall back to their name.
            return CurrentWorkingState switch
            {
                AddonWorkingState.Freeware => FreewareModuleName,
                AddonWorkingState.Donation => DonationModuleName,
                AddonWorkingState.Reseller => ResellerModuleName,
                AddonWorkingState.Licensed => "Licence active",
                _ => CurrentWorkingState.ToString()
            };
        }
        /// <summary>
        /// Reset to false by ResetTrialRuntimeState at the start of every DetermineWorkingState
        /// call.
        /// </summary>
        public static bool IsGraceTrial { get; private set; }
        /// <summary>
        /// Tier from the last DetermineWorkingState call; it stays Freeware until that method runs.
        /// </summary>
        internal static AddonWorkingState CurrentWorkingState { get; private set; } = AddonWorkingState.Freeware;

        // ── Trial-Tage im lokalen Nutzer-Profil ───────
        public static int TrialDaysElapsed { get; private set; } = -1;
        /// <summary>
        /// A value of -1 means not computed. DetermineWorkingState sets both trial counters back to
        /// -1 whenever the licence is Active.
        /// </summary>
        public static int TrialDaysRemaining { get; private set; } = -1;

        // ── Lizenz-Ablauf (>= 0) ─────────────────────
        public static int DaysUntilLicenseExpiry { get; private set; } = -1;

        /// <summary>
        /// Reset to -1 together with IsGraceTrial by ResetTrialRuntimeState.
        /// </summary>
        public static int GraceTrialDaysRemaining { get; private set; } = -1;

        /// <summary>
        /// Computes the tier and also updates the public status properties and the log, unlike
        /// DetermineEffectiveWorkingState, which has no side effects. Any state other than Active,
        /// including Grace, gives Freeware unless the licence is an expired Reseller licence.
        /// </summary>
        internal static AddonWorkingState DetermineWorkingState(LicenseInfo lic)
        {
            // Null is rejected here, whereas the other tier helpers treat a null licence as
            // Freeware.
            ArgumentNullException.ThrowIfNull(lic);

            // Grace-trial fields are cleared first, so every outcome below starts from their
            // not-computed values.
            ResetTrialRuntimeState();

            var today = DateTime.UtcNow.Date;
            if (lic.State != LicenseState.Active)
            {
                // The expiry countdown only has meaning for an active licence.
                DaysUntilLicenseExpiry = -1;
                if (IsExpiredReseller(lic))
                {
                    CurrentWorkingState = AddonWorkingState.Reseller;
                    PropertyToolsLog.Write("LicenseHelper", "Working state: Reseller (expired Reseller licence).");
                    return CurrentWorkingState;
                }

                CurrentWorkingState = AddonWorkingState.Freeware;
                PropertyToolsLog.Write("LicenseHelper", "Working state: Freeware (no active licence entitlement).");
                return CurrentWorkingState;
            }

            TrialDaysElapsed = -1;
            TrialDaysRemaining = -1;

            // Days are counted from today's UTC date and clamped at 0. A missing valid_until
            // (default DateTime) gives -1. Example: a ValidUntil nine days after today gives 9,
            // and a ValidUntil of today gives 0.
            DaysUntilLicenseExpiry = lic.ValidUntil == default
                ? -1
                : Math.Max(0, (lic.ValidUntil.Date - today).Days);

            // Reseller takes precedence over Donation. An active licence with neither, even one
            // with no modules at all, is Licensed.
            CurrentWorkingState = GetEntitledWorkingState(lic.Modules);
            PropertyToolsLog.Write("LicenseHelper", $"Working state: {CurrentWorkingState}.");
            return CurrentWorkingState;
        }

        internal static bool IsFreewareMode(LicenseInfo lic)
        {
            // Freeware here means there is neither an active licence nor an expired Core or
            // Reseller licence.
            return DetermineEffectiveWorkingState(lic) == AddonWorkingState.Freeware;
        }

        /// <summary>
        /// Side-effect-free counterpart of DetermineWorkingState that also accepts null. It differs
        /// for expired licences: an expired Core-only licence yields Donation here, while
        /// DetermineWorkingState gives Freeware for it.
        /// </summary>
        internal static AddonWorkingState DetermineEffectiveWorkingState(LicenseInfo lic)
        {
            // For a null licence, lic?.State is null and not Active, so control falls through to
            // the checks below.
            if (lic?.State == LicenseState.Active)
            {
                return GetEntitledWorkingState(lic.Modules);
            }

            // An expired Reseller licence keeps the Reseller tier; an expired Core licence is
            // downgraded to Donation.
            if (IsExpiredPremium(lic))
            {
                return ContainsModule(lic.Modules, ResellerModuleName)
                    ? AddonWorkingState.Reseller
                    : AddonWorkingState.Donation;
            }

            return AddonWorkingState.Freeware;
        }

        /// <summary>
        /// Returns the module list the runtime should act on. Example: an expired Core licence
        /// gives [Donation, iLogic], no licence gives [Freeware], and an active licence with
        /// modules [core, CORE, ""] and no Reseller or Donation gives [core].
        /// </summary>
        internal static IReadOnlyList<string> GetEffectiveModulesForRuntime(LicenseInfo lic)
        {
            // Checked first, so the licence's own module list is ignored for an expired premium
            // licence.
            if (IsExpiredPremium(lic))
            {
                return ContainsModule(lic.Modules, ResellerModuleName)
                    ? new[] { ResellerModuleName, ILogicModuleName }
                    : new[] { DonationModuleName, ILogicModuleName };
            }

            var workingState = DetermineEffectiveWorkingState(lic);
            if (workingState == AddonWorkingState.Freeware)
            {
                return new[] { FreewareModuleName };
            }

            // Blank entries are dropped and duplicates removed case-insensitively, keeping the
            // first spelling. ToList builds a new list, so the additions below never touch the
            // licence's own array.
            var modules = lic?.Modules?
                .Where(module => !string.IsNullOrWhiteSpace(module))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList() ?? new List<string>();

            // Donation and Reseller tiers always include iLogic. AddModuleIfMissing prevents
            // duplicates when the licence already lists it; the Licensed tier adds nothing.
            if (workingState == AddonWorkingState.Donation)
            {
                AddModuleIfMissing(modules, DonationModuleName);
                AddModuleIfMissing(modules, ILogicModuleName);
            }
            else if (workingState == AddonWorkingState.Reseller)
            {
                AddModuleIfMissing(modules, ResellerModuleName);
                AddModuleIfMissing(modules, ILogicModuleName);
            }

            return modules;
        }

        /// <summary>
        /// Creates the date in both registry locations on first use. If the helper reports failure,
        /// the cached date is returned, or else today's UTC date, which is not stored.
        /// </summary>
        public static DateTime GetOrCreateTrialStartDate()
        {
            if (TryLoadOrCreateTrialStartDate(createWhenMissing: true, out var trialStartDate))
            {
                s_trialStartDate = trialStartDate;
                return trialStartDate;
            }

            return s_trialStartDate ?? DateTime.UtcNow.Date;
        }

        /// <summary>
        /// Read-only variant: it never creates a date when none is stored, but it still
        /// synchronises the two locations when they disagree. It returns the cached value, possibly
        /// null, when nothing is found.
        /// </summary>
        public static DateTime? GetRecordedTrialStartDate()
        {
            if (TryLoadOrCreateTrialStartDate(createWhenMissing: false, out var trialStartDate))
            {
                s_trialStartDate = trialStartDate;
                return trialStartDate;
            }

            return s_trialStartDate;
        }

        // ── Install-ID (pro Nutzer, HKCU) ─────────────
        public static Guid GetOrCreateInstallId()
        {
            // Fast path after the first call, so the registry is touched at most once per process.
            if (s_installId.HasValue)
                return s_installId.Value;

            var installId = LoadOrCreateInstallId();
            s_installId = installId;
            return installId;
        }

        // ── Lizenz laden & validieren (F-4) ──────────
        public static LicenseInfo LoadLicense(string addinDirectory, string configDirectory)
        {
            // 1) .lic-Kandidaten sammeln: Config-Verzeichnis (Benutzer)
            //    und Add-In-Verzeichnis (globale Lizenz neben dll).
            //    HashSet verhindert Doppeleinträge wenn beide gleich sind.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var candidates = new List<string>();

            // The config directory is enumerated first, so its paths win the de-duplication when
            // both directories are the same. Order also decides which of two equally ranked
            // licences is kept, since ties keep the earlier one.
            foreach (var p in FindLicenseFiles(configDirectory)
                            .Concat(FindLicenseFiles(addinDirectory)))
                if (seen.Add(p)) candidates.Add(p);

            // With no files anywhere, the stored licence is replaced by a new default LicenseInfo,
            // so no earlier result lingers.
            if (candidates.Count == 0)
            {
                s_lastDiagnosticMsg =
                    $"No .lic file found.\nSearched:\n" +
                    $"  • {configDirectory ?? "(null)"}\n" +
                    $"  • {addinDirectory ?? "(null)"}";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                s_lastLoadedLicense = new LicenseInfo();
                return s_lastLoadedLicense;
            }

            PropertyToolsLog.Write("LicenseHelper",
                $"Found {candidates.Count} .lic candidate(s).");

            // 2) Jeden Kandidaten evaluieren; gültige (signatur ok,
            //    nicht abgelaufen) dominieren jede abgelaufene.
            //    Danach der juengste ValidFrom-Datum gewinnt.
            DateTime today = DateTime.UtcNow.Date;
            LicenseInfo? best = null;

            foreach (var licPath in candidates)
            {
                PropertyToolsLog.Write("LicenseHelper", "Evaluating: " + licPath);

                LicenseInfo result;
                try
                {
                    // The read is bounded by MaximumLicenseBytes. ValidateLicense catches all
                    // exceptions itself, so this catch handles failures from the reader.
                    result = ValidateLicense(BoundedTextReader.ReadFile(licPath, MaximumLicenseBytes));
                }
                catch (Exception ex)
                {
                    PropertyToolsLog.Write("LicenseHelper",
                        "License file could not be read: " + licPath,
                        ex);
                    continue;
                }

                // Invalid results are dropped without a further entry here, because the validator
                // has already logged its reason.
                if (result.State == LicenseState.Invalid) continue;

                // Zukunftsdatierte Lizenz überspringen: ValidFrom.Date<=Today ist erforderlich.
                if (result.ValidFrom != default
                    && result.ValidFrom.Date > today)
                {
                    PropertyToolsLog.Write("LicenseHelper",
                        $"Skipping future-dated license '{result.LicenseId}' " +
                        $"(valid from {result.ValidFrom:yyyy-MM-dd}).");
                    continue;
                }

                // Ranking: an Active result beats a non-Active best, and among results in the same
                // state the later ValidFrom wins. An equal or older ValidFrom, or a non-Active
                // result against an Active best, never replaces it. Example: an Active licence
                // from last year and an expired one from this year give the Active one in either
                // order.
                bool currentIsBetter =
                    best == null ||
                    (result.State == LicenseState.Active && best.State != LicenseState.Active) ||
                    (result.State == best.State && result.ValidFrom > best.ValidFrom);

                if (currentIsBetter) best = result;
            }

            if (best != null)
            {
                // The message is rebuilt for the chosen licence, because each ValidateLicense call
                // overwrote s_lastDiagnosticMsg for whichever file it handled last.
                string diag = best.State == LicenseState.Active
                    ? $"Active — licensed to ‘{best.Customer}’ until " +
                      $"{(best.ValidUntil != default ? best.ValidUntil.ToString("yyyy-MM-dd") : "unknown")}."
                    : $"Expired — was licensed to ‘{best.Customer}’ until " +
                      $"{(best.ValidUntil != default ? best.ValidUntil.ToString("yyyy-MM-dd") : "unknown")}.";
                s_lastDiagnosticMsg = diag;
                PropertyToolsLog.Write("LicenseHelper",
                    $"Selected license '{best.LicenseId}' (ValidFrom={best.ValidFrom:yyyy-MM-dd}).");
                s_lastLoadedLicense = best;
                return best;
            }

            // 3) Nur ungültige oder unlesbare Kandidaten gefunden
            s_lastDiagnosticMsg = candidates.Count == 1
                ? "License file found but could not be validated.\n" +
                  "Searched:\n  • " + (configDirectory ?? "(null)") +
                  "\n  • " + (addinDirectory ?? "(null)")
                : $"No valid license found among {candidates.Count} .lic file(s).\n" +
                  $"Searched:\n  • {configDirectory ?? "(null)"}\n  • {addinDirectory ?? "(null)"}";
            PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
            // Reached when every candidate failed to read, was Invalid or was future-dated. The
            // per-file reasons exist only in the log.
            s_lastLoadedLicense = new LicenseInfo();
            return s_lastLoadedLicense;
        }

        // ─────────────────────────────────────────────
        //  Gemeinsame Validierungs-Logik (für beide Quellen)
        // ─────────────────────────────────────────────
        // Signatur wird ueber den kanonischen Payload (UTF-8-JSON) geprüft.
        // Jeder Fehler degradiert sauber auf LicenseState.Invalid.
        // ─────────────────────────────────────────────
        private static LicenseInfo ValidateLicense(string json)
        {
            // Turns every exception from parsing or verification into a default LicenseInfo so
            // that LoadLicense can move on to the next file. JSON syntax errors get their own
            // message prefix.
            try
            {
                return ValidateLicenseCore(json);
            }
            catch (JsonException ex)
            {
                s_lastDiagnosticMsg = "License JSON parse error: " + ex.Message;
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg, ex);
                return new LicenseInfo();
            }
            catch (Exception ex)
            {
                s_lastDiagnosticMsg = "License validation error:\n  " + ex.GetType().Name + ": " + ex.Message;
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg, ex);
                return new LicenseInfo();
            }
        }

        /// <summary>
        /// Order matters here. The signer is checked against the revocation list and the key table
        /// before any signature work, and the licence fields are read only after the signature has
        /// verified, so unverified content never reaches the returned LicenseInfo.
        /// </summary>
        private static LicenseInfo ValidateLicenseCore(string json)
        {
            // The document is disposed when the method exits, and the JsonElements taken from it
            // are used only inside this method.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // --- Hauptstruktur: { license, signer, signature } ---
            if (!root.TryGetProperty("license", out var licenseEl) ||
                !root.TryGetProperty("signer", out var signerEl) ||
                !root.TryGetProperty("signature", out var sigEl))
            {
                s_lastDiagnosticMsg = "License JSON is missing required sections (license / signer / signature).";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 1) Key-Ausweis lesen und gegen Trust-Ankerbasis abgleichen
            string? keyId = signerEl.TryGetProperty("key_id", out var kIdEl) ? kIdEl.GetString() : null;
            // Both key_id and signer_id are required. A non-string value makes GetString throw,
            // which ValidateLicense reports as a validation error.
            string? signerId = signerEl.TryGetProperty("signer_id", out var sIdEl) ? sIdEl.GetString() : null;
            if (string.IsNullOrWhiteSpace(keyId) || string.IsNullOrWhiteSpace(signerId))
            {
                s_lastDiagnosticMsg = "License signer section is incomplete.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 2) Revoked-Prüfung (Defense in Depth)
            if (s_revokedKeyIds.Contains(keyId!))
            {
                s_lastDiagnosticMsg = "Signing key ‘" + keyId + "’ has been revoked.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 3) Public Key per Key-ID holen
            if (!s_trustedKeys.TryGetValue(keyId!, out var trusted))
            {
                s_lastDiagnosticMsg = "Unknown signing key_id ‘" + keyId + "’.\nRebuild the add-in after running Generate-Keys-Sales*.ps1.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // signer_id im Payload muss zur Key-ID passen (kein cross-Key-Betrug)
            if (!StringComparer.OrdinalIgnoreCase.Equals(trusted.Name, signerId))
            {
                s_lastDiagnosticMsg = $"signer_id ‘{signerId}’ does not match the owner of key ‘{keyId}’.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 4) Canonicaler Payload = { license, signer } (ohne signature),
            //    byte-genaue Kodierung. Das muss mit
            //    dem Signierungs-Skript symmetrisch sein.
            string canonicalPayload = BuildCanonicalPayload(licenseEl, signerEl);
            // The signed bytes are the UTF-8 form of the canonical string, not the file's own
            // bytes, so verification depends on CanonicalJsonWriter producing exactly the text the
            // signing side produced.
            byte[] payloadBytes = Encoding.UTF8.GetBytes(canonicalPayload);

            // 5) Signatur dekodieren
            string? sigB64 = sigEl.GetString();
            byte[] sigBytes;
            try
            {
                // A JSON null signature becomes an empty byte array, which then fails verification
                // instead of failing to decode.
                sigBytes = Convert.FromBase64String(sigB64 ?? string.Empty);
            }
            catch
            {
                s_lastDiagnosticMsg = "Signature field is not valid Base64.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 6) Ed25519-Verifikation
            if (!VerifySignature(trusted.PublicKey, payloadBytes, sigBytes))
            {
                s_lastDiagnosticMsg = "Ed25519 signature verification failed.\n" +
                                      "Possible causes: wrong public key in add-in, tampered file, or \n" +
                                      "canonical JSON mismatch between signing script and add-in.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // 7) Lizenzdaten auslesen
            string licId = licenseEl.TryGetProperty("license_id", out var lId) ? lId.GetString() : string.Empty;
            // A missing license_id or customer becomes an empty string, while an explicit JSON
            // null yields null.
            string cust = licenseEl.TryGetProperty("customer", out var cust_el) ? cust_el.GetString() : string.Empty;

            // max_seats defaults to 0 when absent. A value that is not an integer throws, and the
            // whole file is then treated as a validation error.
            int maxSeats = licenseEl.TryGetProperty("max_seats", out var ms) ? ms.GetInt32() : 0;

            // Throughout this class a default DateTime marks an absent date: a default validFrom
            // means no start limit, and a default validUntil means no expiry.
            DateTime validFrom = default;
            DateTime validUntil = default;

            // valid_from optional (fehlend/null = immer gültig bis valid_until)
            if (licenseEl.TryGetProperty("valid_from", out var vfr) && vfr.GetString() is { } ts1)
                DateTime.TryParseExact(ts1, "yyyy-MM-dd", null, DateTimeStyles.None, out validFrom);

            // Dates must be exactly yyyy-MM-dd. A string in any other form leaves the value at
            // default, which DetermineLicenseState treats like an absent date.
            if (licenseEl.TryGetProperty("valid_until", out var vl) && vl.GetString() is { } ts2)
                DateTime.TryParseExact(ts2, "yyyy-MM-dd", null, DateTimeStyles.None, out validUntil);

            var modules = new List<string>();
            // If present, modules must be an array, because EnumerateArray throws otherwise. JSON
            // null entries are skipped.
            if (licenseEl.TryGetProperty("modules", out var modsEl))
                foreach (var m in modsEl.EnumerateArray())
                    if (m.GetString() is { } t) modules.Add(t);

            // MaxInventorYear (optional): Lizenz stoppt Funktionsumfang, sobald
            // die geladene Inventor-Version sie überschreitet (→ Freeware-Fallback).
            int maxInventorYear = 0;
            // Only numeric values count. Any other kind leaves the cap at 0, which means no cap.
            if (licenseEl.TryGetProperty("max_inventor_year", out var miy) && miy.ValueKind == JsonValueKind.Number)
                maxInventorYear = miy.GetInt32();

            // The cut-off applies only when both years are known. Example: a cap of N with
            // s_inventorReleaseYear N+1 rejects the licence, while equal years pass.
            if (maxInventorYear > 0 && s_inventorReleaseYear > 0 && s_inventorReleaseYear > maxInventorYear)
            {
                s_lastDiagnosticMsg =
                    $"Licence '{licId}' covers Inventor up to {maxInventorYear}; " +
                    $"running {s_inventorReleaseYear}. Falling back to Freeware.";
                PropertyToolsLog.Write("LicenseHelper", s_lastDiagnosticMsg);
                return new LicenseInfo();
            }

            // A Grace state from DetermineLicenseState is logged and described as Expired, because
            // only Active is singled out in these strings.
            var state = DetermineLicenseState(validFrom, validUntil);
            string stateStr = state == LicenseState.Active ? "Active" : "Expired";
            string untilStr = validUntil != default ? validUntil.ToString("yyyy-MM-dd") : "unknown";
            string freezeStr = maxInventorYear > 0 ? $", MaxInventorYear={maxInventorYear}" : string.Empty;
            s_lastDiagnosticMsg = state == LicenseState.Active
                ? $"Active — licensed to ‘{cust}’ until {untilStr}."
                : $"Expired — was licensed to ‘{cust}’ until {untilStr}.";
            PropertyToolsLog.Write("LicenseHelper",
                $"License '{licId}' for '{cust}' validated. State={stateStr}, Signer={signerId}, KeyId={keyId}{freezeStr}");

            return new LicenseInfo(licId, cust, validFrom, validUntil, maxSeats,
                                   modules.ToArray(), signerId, keyId, state, maxInventorYear);
        }

        // ─────────────────────────────────────────────
        //  Gültigkeitszeitraum (UTC-Datum)  →  Active / Expired
        // ─────────────────────────────────────────────
        private static LicenseState DetermineLicenseState(DateTime validFrom, DateTime validUntil)
        {
            // Compares against the UTC calendar date, and both boundary days are inclusive. A
            // licence is Active on its valid_from day and still Active on its valid_until day, and
            // becomes Grace the day after.
            DateTime today = DateTime.UtcNow.Date;

            // Zukunftsdatierung prüfen: ValidFrom.Date<= heute erforderlich.
            if (validFrom != default && today < validFrom)
                return LicenseState.Invalid;

            // valid_until fehlend/null = unbegrenzt gültig (kauflizenz ohne Ablaufdatum)
            if (validUntil != default && today > validUntil)
                return LicenseState.Grace;

            return LicenseState.Active;
        }

        // ─────────────────────────────────────────────
        //  Ed25519-Verifikation mit NSec.Cryptography
        // ─────────────────────────────────────────────
        private static bool VerifySignature(byte[] publicKeyBytes, byte[] payload, byte[] signature)
        {
            // Any exception from key import or verification is logged and reported as a failed
            // check instead of propagating.
            try
            {
                var algo = SignatureAlgorithm.Ed25519;
                // Keys in s_trustedKeys are raw 32-byte Ed25519 public keys, the format this
                // import expects.
                var pub = PublicKey.Import(algo, publicKeyBytes, KeyBlobFormat.RawPublicKey);
                return algo.Verify(pub, payload, signature);
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write("LicenseHelper",
                    "Ed25519 verification threw an exception.", ex);
                return false;
            }
        }

        // ─────────────────────────────────────────────
        //  Canonicaler Payload = { "license": <licenseEl>, "signer": <signerEl> }
        // ─────────────────────────────────────────────
        // Identische Regeln auf der Signierungs-Seite führen zur nämlichen Bytefolge.
        // → Jede nachträgliche Änderung an ‚license‘ / ‚signer‘ invalidiert die Ed25519-Signatur.
        // ─────────────────────────────────────────────
        private static string BuildCanonicalPayload(
            System.Text.Json.JsonElement licenseEl,
            System.Text.Json.JsonElement signerEl)
        {
            // Each section is canonicalised separately, then wrapped in a fixed envelope with
            // license before signer. Changing that order or the envelope text changes the bytes
            // for every file and fails all existing signatures.
            string license = CanonicalJsonWriter.Canonicalize(licenseEl);
            string signer = CanonicalJsonWriter.Canonicalize(signerEl);
            // Die Top-Level-Hülle selbst ist deterministisch – nur Kindelemente müssen sortiert werden.
            return "{\"license\":" + license + ",\"signer\":" + signer + "}";
        }

        // ── Install-ID aus HKCU\Software\Autodesk\InventorConfig\PropertyExtensions (erzeugt einmalig) ─
        private static Guid LoadOrCreateInstallId()
        {
            try
            {
                // Opens the key for writing and creates it when it is missing, so a first run can
                // store a new ID.
                using var key = Registry.CurrentUser.OpenSubKey(
                                    "Software\\Autodesk\\InventorConfig\\PropertyExtensions", writable: true)
                             ?? Registry.CurrentUser.CreateSubKey("Software\\Autodesk\\InventorConfig\\PropertyExtensions", writable: true);

                // A missing or unparsable WorkspaceId is replaced by a new GUID, so a damaged
                // entry is regenerated without any message.
                if (key?.GetValue("WorkspaceId") is string idStr
                    && Guid.TryParse(idStr, out Guid existingId))
                {
                    return existingId;
                }

                var newId = Guid.NewGuid();
                // If key is null, the new ID is not stored and exists only in memory for this
                // process.
                key?.SetValue("WorkspaceId", newId.ToString());
                return newId;
            }
            catch (Exception ex)
            {
                // Any registry exception yields a transient GUID. GetOrCreateInstallId caches it,
                // so it stays stable only within this process.
                PropertyToolsLog.Write("LicenseHelper",
                    "Install ID registry access failed; using transient GUID.", ex);
                return Guid.NewGuid(); // Fallback: transient
            }
        }

        /// <summary>
        /// Same as GetOrCreateTrialStartDate, except that its fallback ignores the cached value and
        /// returns today's UTC date.
        /// </summary>
        private static DateTime LoadOrCreateTrialStartDate()
        {
            if (TryLoadOrCreateTrialStartDate(createWhenMissing: true, out var trialStartDate))
            {
                s_trialStartDate = trialStartDate;
                return trialStartDate;
            }

            return DateTime.UtcNow.Date;
        }

        /// <summary>
        /// Precedence is Reseller, then Donation, otherwise Licensed. Core and unknown module names
        /// do not change the tier.
        /// </summary>
        private static AddonWorkingState GetEntitledWorkingState(IReadOnlyList<string> modules)
        {
            if (ContainsModule(modules, ResellerModuleName))
            {
                return AddonWorkingState.Reseller;
            }

            if (ContainsModule(modules, DonationModuleName))
            {
                return AddonWorkingState.Donation;
            }

            return AddonWorkingState.Licensed;
        }

        /// <summary>
        /// Null-safe, case-insensitive membership check used for every module comparison in this
        /// class.
        /// </summary>
        private static bool ContainsModule(IReadOnlyList<string> modules, string moduleName)
        {
            return modules != null &&
                   modules.Contains(moduleName, StringComparer.OrdinalIgnoreCase);
        }

        private static void AddModuleIfMissing(List<string> modules, string moduleName)
        {
            // The check ignores case, so "ILOGIC" already in the list blocks adding "iLogic".
            if (!ContainsModule(modules, moduleName))
            {
                modules.Add(moduleName);
            }
        }

        // Trial-start date is synchronized across all known locations to prevent trial reset
        // by clearing one location while the other stores a possibly older value.
        private static readonly (string UninstallPath, string ValueName)[] s_trialStartLocations =
        {
            ("Software\\Autodesk\\InventorConfig\\PropertyExtensions", "TrialStartDate"),
            ("Software\\InvProp\\Extensions", "Start")
        };

        /// <summary>
        /// Reads both locations, takes the earliest valid date, and rewrites both whenever one is
        /// missing, unreadable or different, so clearing or editing one value cannot move the start
        /// later. Example: one location holds day 10 and the other day 3, so day 3 is returned and
        /// written to both.
        /// </summary>
        private static bool TryLoadOrCreateTrialStartDate(bool createWhenMissing, out DateTime trialStartDate)
        {
            trialStartDate = default;
            var foundTrialStartDates = new List<DateTime>(s_trialStartLocations.Length);
            bool hasMissingOrInvalidLocation = false;

            foreach (var (path, valueName) in s_trialStartLocations)
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(path, writable: false);
                    if (TryReadTrialStartDate(key, valueName, out var value))
                    {
                        // .Date drops any time part, so the comparison below is by day.
                        foundTrialStartDates.Add(value.Date);
                    }
                    else
                    {
                        // A missing key, a missing value or a string not in yyyy-MM-dd form all
                        // count as missing and trigger a rewrite.
                        hasMissingOrInvalidLocation = true;
                    }
                }
                catch (Exception ex)
                {
                    hasMissingOrInvalidLocation = true;
                    PropertyToolsLog.Write("LicenseHelper",
                        $"Trial start date registry read failed for HKCU\\{path}\\{valueName}.", ex);
                }
            }

            if (foundTrialStartDates.Count > 0)
            {
                trialStartDate = foundTrialStartDates.Min();

                // A local copy is needed because an out parameter cannot be captured in the lambda
                // below.
                var selectedTrialStartDate = trialStartDate;
                if (hasMissingOrInvalidLocation ||
                    foundTrialStartDates.Any(date => date != selectedTrialStartDate))
                {
                    WriteTrialStartDateToAllLocations(trialStartDate, "Trial start date synchronized");
                }

                return true;
            }

            // Read-only callers stop here without creating anything.
            if (!createWhenMissing)
                return false;

            // A new trial starts on today's UTC date, stored in both locations.
            trialStartDate = DateTime.UtcNow.Date;
            WriteTrialStartDateToAllLocations(trialStartDate, "Trial start date created");
            return true;
        }

        private static bool TryReadTrialStartDate(RegistryKey key, string valueName, out DateTime trialStartDate)
        {
            // Only string values count; a value stored with another registry type reads as
            // missing.
            string storedValue = key?.GetValue(valueName) as string;
            if (storedValue != null &&
                DateTime.TryParseExact(storedValue, "yyyy-MM-dd", null,
                                       DateTimeStyles.None, out var parsedTrialStartDate))
            {
                trialStartDate = parsedTrialStartDate;
                return true;
            }

            trialStartDate = default;
            return false;
        }

        private static void WriteTrialStartDateToAllLocations(DateTime trialStartDate, string logPrefix)
        {
            // Stored as yyyy-MM-dd, the same form that TryReadTrialStartDate parses.
            string trialStartDateValue = trialStartDate.Date.ToString("yyyy-MM-dd");

            foreach (var (path, valueName) in s_trialStartLocations)
            {
                try
                {
                    // Each location is written independently, so a failure in one is logged and
                    // does not stop the other.
                    using var writableKey = Registry.CurrentUser.OpenSubKey(path, writable: true)
                                         ?? Registry.CurrentUser.CreateSubKey(path, writable: true);
                    writableKey?.SetValue(valueName, trialStartDateValue);
                }
                catch (Exception ex)
                {
                    PropertyToolsLog.Write("LicenseHelper",
                        $"{logPrefix} write failed for HKCU\\{path}\\{valueName}.", ex);
                }
            }

            // The cache is updated even if every write failed, so later fallbacks in this process
            // still see this date.
            s_trialStartDate = trialStartDate.Date;
            PropertyToolsLog.Write("LicenseHelper", $"{logPrefix}: {trialStartDateValue}");
        }

        private static void ResetTrialRuntimeState()
        {
            // Restores the not-computed values that DetermineWorkingState starts from.
            IsGraceTrial = false;
            GraceTrialDaysRemaining = -1;
        }

        private static IEnumerable<string> FindLicenseFiles(string directory)
        {
            // A null, blank or absent directory yields no candidates instead of throwing. Only
            // top-level *.lic files are listed, and subfolders are ignored.
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(directory, "*.lic", SearchOption.TopDirectoryOnly);
        }
    }
}
