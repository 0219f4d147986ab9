namespace netExtensionLib.Password
{
    /// <summary>
    /// Score of the password
    /// </summary>
    public enum PasswordScore
    {
        /// <summary>
        /// Ordered from 0 to 5, so scores can be compared numerically.
        /// </summary>
        Blank = 0,
        VeryWeak = 1,
        Weak = 2,
        Medium = 3,
        Strong = 4,
        VeryStrong = 5
    }
}
