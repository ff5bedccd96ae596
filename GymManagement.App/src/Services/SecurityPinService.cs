/*
 * Guards protected actions with a 4-digit PIN kept as a salted PBKDF2 hash inside settings loaded
 * from and saved through SecurityPinSettingsStore. One shared instance holds the unlock window and
 * the timed block in memory only, while the miss count is saved on every change, so a restart ends
 * any unlock or block but keeps the count. The unlock, set, configure and reset paths all read and
 * write the same in-memory settings object, and Initialize reloads it from the store. A one-second
 * timer raises countdown events during a block and stops itself when the block ends.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// Outcome of a PIN operation: a flag plus a message for display, built through Ok and Fail.
    /// </summary>
    public sealed class SecurityPinResult
    {
        public bool Success { get; init; }
        public string Message { get; init; } = string.Empty;

        public static SecurityPinResult Ok(string message) => new() { Success = true, Message = message };

        public static SecurityPinResult Fail(string message) => new() { Success = false, Message = message };
    }

    /// <summary>
    /// The PIN lock in front of member and plan changes. After an unlock, protected actions pass
    /// for TimeoutMinutes. Wrong PINs count down 5 attempts; from the third miss each miss also
    /// blocks input for a short while, and at 0 only a reset with the owner's phone helps.
    /// </summary>
    public sealed class SecurityPinService
    {
        public const int MaxAttempts = 5;
        private const int BlockAfterFailures = 3;
        private const int BlockSeconds = 30;
        private const int HashIterations = 100_000;

        /// <summary>
        /// The shared instance callers use, timed by the system UTC clock; the internal constructor
        /// accepts another clock function.
        /// </summary>
        public static SecurityPinService Instance { get; } = new SecurityPinService(() => DateTime.UtcNow);

        private readonly SecurityPinSettingsStore _store = new SecurityPinSettingsStore();
        private readonly Func<DateTime> _utcNow;
        private readonly Timer _blockTimer;
        private SecurityPinSettings _settings;
        private DateTime? _unlockedUntilUtc;
        private DateTime? _blockedUntilUtc;

        /// <summary>
        /// Raised when the lock state changes, and every second while a block counts down; it may
        /// come from a timer thread. A successful unlock raises none: the PIN dialog, its only
        /// subscriber, closes itself then.
        /// </summary>
        public event Action? StateChanged;

        internal SecurityPinService(Func<DateTime> utcNow)
        {
            _utcNow = utcNow;
            // Settings are loaded here and again on each Initialize; writes go to this in-memory
            // copy and are saved at once.
            _settings = _store.Load();
            // Created with no due time, so the timer does not tick until a block starts it.
            _blockTimer = new Timer(_ => OnBlockTick());
        }

        /// <summary>
        /// Reloads the stored settings; the unlock state is kept, so calling it again is harmless.
        /// </summary>
        public void Initialize()
        {
            _settings = _store.Load();
        }

        public bool IsFeatureEnabled => _settings.IsEnabled;
        private bool HasPin => !string.IsNullOrEmpty(_settings.PinHash) && !string.IsNullOrEmpty(_settings.PinSalt);
        /// <summary>
        /// Protection needs both the enabled flag and a stored hash and salt; an enabled flag with
        /// no PIN counts as off, so every action passes.
        /// </summary>
        public bool IsProtectionEnabled => IsFeatureEnabled && HasPin;
        /// <summary>
        /// The comparison is strictly before the end, so at the exact end instant the lock is back.
        /// </summary>
        public bool IsUnlocked => _unlockedUntilUtc.HasValue && _utcNow() < _unlockedUntilUtc.Value;
        public int TimeoutMinutes => _settings.TimeoutMinutes;
        /// <summary>
        /// Clamped at 0, so a stored count above 5 still reads as no tries left.
        /// </summary>
        public int RemainingAttempts => Math.Max(0, MaxAttempts - _settings.FailedAttempts);

        public int RemainingBlockSeconds
        {
            get
            {
                if (!_blockedUntilUtc.HasValue)
                    return 0;

                var seconds = (_blockedUntilUtc.Value - _utcNow()).TotalSeconds;
                // Rounded up so the countdown never shows 0 while time remains: 29.2 s left reads
                // 30. A past end reads 0 even though the field stays set.
                return seconds > 0 ? (int)Math.Ceiling(seconds) : 0;
            }
        }

        public SecurityPinResult TryUnlock(string pin)
        {
            if (!IsProtectionEnabled)
                return SecurityPinResult.Ok("PIN lock is disabled.");

            // Checked before the block, so once the count reaches 5 the lockout message shows
            // instead of a countdown.
            if (RemainingAttempts == 0)
                return SecurityPinResult.Fail("Maximum incorrect attempts reached. Reset your PIN from Settings.");

            if (RemainingBlockSeconds > 0)
                return SecurityPinResult.Fail($"Too many failed attempts. Try again in {RemainingBlockSeconds}s.");

            // A null PIN is hashed as the empty string instead of throwing.
            if (VerifyPin(pin ?? string.Empty))
            {
                _settings.FailedAttempts = 0;
                _store.Save(_settings);
                _blockedUntilUtc = null;
                _unlockedUntilUtc = _utcNow().AddMinutes(TimeoutMinutes);
                return SecurityPinResult.Ok("Unlocked.");
            }

            // The miss is saved before the outcome is chosen, so closing the app mid-prompt does
            // not undo it.
            _settings.FailedAttempts++;
            _store.Save(_settings);
            SecurityPinResult result;
            // Worked count: misses 1 and 2 give 4 and 3 attempts left; misses 3 and 4 each start a
            // 30-second block; miss 5 leaves 0 and ends in lockout with no block.
            if (RemainingAttempts == 0)
            {
                result = SecurityPinResult.Fail("Maximum incorrect attempts reached. Reset your PIN from Settings.");
            }
            else if (_settings.FailedAttempts >= BlockAfterFailures)
            {
                _blockedUntilUtc = _utcNow().AddSeconds(BlockSeconds);
                // The first tick comes after one second and then every second, each raising
                // StateChanged until OnBlockTick stops the timer.
                _blockTimer.Change(1000, 1000);
                result = SecurityPinResult.Fail($"Incorrect PIN. Try again in {BlockSeconds}s.");
            }
            else
            {
                result = SecurityPinResult.Fail($"Incorrect PIN. {RemainingAttempts} attempt(s) left.");
            }

            RaiseStateChanged();
            return result;
        }

        public void LockNow()
        {
            // Only the unlock window is cleared; the miss count and any running block stay as they
            // are.
            _unlockedUntilUtc = null;
            RaiseStateChanged();
        }

        /// <summary>
        /// Stores a new 4-digit PIN and clears the miss count; whoever set it counts as unlocked.
        /// While the lock is on and locked it refuses: only a reset with the owner's phone passes.
        /// </summary>
        public SecurityPinResult SetOrChangePin(string pin)
        {
            // When protection is off, or the unlock window is still open, the PIN is stored
            // directly.
            return IsLockedOut ? LockedResult : StorePin(pin);
        }

        private bool IsLockedOut => IsProtectionEnabled && !IsUnlocked;

        private static SecurityPinResult LockedResult => SecurityPinResult.Fail(
            "PIN lock is locked. Unlock with the current PIN (any protected action asks for it) or use Reset PIN.");

        private SecurityPinResult StorePin(string pin)
        {
            // char.IsDigit accepts any Unicode decimal digit, not only 0-9; resets go through this
            // same check.
            if (string.IsNullOrEmpty(pin) || pin.Length != 4 || !pin.All(char.IsDigit))
                return SecurityPinResult.Fail("PIN must be exactly 4 digits.");

            // A new 16-byte salt each time, so storing the same PIN again gives a different hash.
            var salt = RandomNumberGenerator.GetBytes(16);
            _settings.PinSalt = Convert.ToBase64String(salt);
            _settings.PinHash = Convert.ToBase64String(HashPin(pin, salt));
            // Storing a PIN clears the miss count and the block but leaves IsEnabled alone; only
            // UpdateConfiguration turns the lock on.
            _settings.FailedAttempts = 0;
            _store.Save(_settings);
            _blockedUntilUtc = null;
            _unlockedUntilUtc = _utcNow().AddMinutes(TimeoutMinutes);
            RaiseStateChanged();
            return SecurityPinResult.Ok("Security PIN saved.");
        }

        public SecurityPinResult UpdateConfiguration(bool enabled, int timeoutMinutes)
        {
            if (IsLockedOut)
                return LockedResult;

            // Only enabling needs a PIN; disabling passes without one, and timeoutMinutes is
            // stored as passed.
            if (enabled && !HasPin)
                return SecurityPinResult.Fail("Set a PIN before enabling PIN lock.");

            _settings.IsEnabled = enabled;
            _settings.TimeoutMinutes = timeoutMinutes;
            _store.Save(_settings);
            RaiseStateChanged();
            return SecurityPinResult.Ok(enabled ? "PIN lock enabled." : "PIN lock disabled.");
        }

        /// <summary>
        /// Phones are compared as the setup dialog normalises them; a blank expected phone never
        /// matches.
        /// </summary>
        public SecurityPinResult ResetPinWithOwnerPhone(string enteredOwnerPhone, string expectedOwnerPhone, string newPin)
        {
            var expected = NormalizePhone(expectedOwnerPhone);
            // Example: +91 98765 43210 and 98765-43210 both normalise to 9876543210 and match;
            // this check neither reads nor changes the miss count.
            if (string.IsNullOrEmpty(expected) || !string.Equals(NormalizePhone(enteredOwnerPhone), expected, StringComparison.Ordinal))
                return SecurityPinResult.Fail("Owner phone verification failed.");

            // A verified reset bypasses the lockout check of SetOrChangePin, so it is the way out
            // after 5 misses.
            var result = StorePin(newPin);
            return result.Success ? SecurityPinResult.Ok("Security PIN reset.") : result;
        }

        public string BuildUnlockIndicatorText()
        {
            if (!IsProtectionEnabled)
                return "PIN Lock: Disabled";

            // Shows the window end in local 12-hour time, such as 03:45 PM; the null-forgiving
            // read holds because IsUnlocked implies a value.
            return IsUnlocked
                ? $"PIN Lock: Unlocked until {_unlockedUntilUtc!.Value.ToLocalTime():hh:mm tt}"
                : "PIN Lock: Locked";
        }

        private bool VerifyPin(string pin)
        {
            try
            {
                var salt = Convert.FromBase64String(_settings.PinSalt);
                var expected = Convert.FromBase64String(_settings.PinHash);
                // Compared in fixed time; a stored hash of a different length simply gives false.
                return CryptographicOperations.FixedTimeEquals(HashPin(pin, salt), expected);
            }
            catch (FormatException)
            {
                // A stored salt or hash that is not valid Base64 makes every PIN wrong, and
                // TryUnlock still counts each try as a miss.
                return false;
            }
        }

        private static byte[] HashPin(string pin, byte[] salt)
        {
            // PBKDF2 with SHA-256, 100,000 iterations and a 32-byte output; changing any of these
            // makes existing stored hashes fail to verify.
            return Rfc2898DeriveBytes.Pbkdf2(pin, salt, HashIterations, HashAlgorithmName.SHA256, 32);
        }

        private static string NormalizePhone(string value)
        {
            var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
            // A 12-digit number starting with 91 loses that prefix, so the country code is
            // optional; numbers of other lengths are left as they are.
            if (digits.Length == 12 && digits.StartsWith("91", StringComparison.Ordinal))
            {
                digits = digits[2..];
            }
            return digits;
        }

        private void OnBlockTick()
        {
            // Stops the timer once the block is over, but still raises one last event so a
            // listener can show zero.
            if (RemainingBlockSeconds == 0)
                _blockTimer.Change(Timeout.Infinite, Timeout.Infinite);

            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            // Handlers run on the calling thread, which is a thread-pool thread when the block
            // timer fires.
            StateChanged?.Invoke();
        }
    }
}
