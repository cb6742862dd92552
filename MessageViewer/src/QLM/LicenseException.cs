/*
 * A license exception type derived from InvalidOperationException, with three subclasses for
 * release, validation and activation failures. LicenseValidator wraps lower-level errors in these
 * types and passes the original as the inner exception, so callers can catch one kind or all of
 * them.
 */
using System;
using System.Runtime.InteropServices;

namespace QLM
{
    #region exception classes

    [ComVisible(false)]
    public class LicenseException : InvalidOperationException
    {
        public LicenseException(String message) : base(message)
        {
        }
        public LicenseException(String message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    [ComVisible(false)]
    public class ReleaseLicenseException : LicenseException
    {
        public ReleaseLicenseException(String message) : base(message)
        {
        }
        public ReleaseLicenseException(String message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Besides validation errors, this type is also thrown by activation when the key is empty
    /// after normalization, before the activation try block.
    /// </summary>
    [ComVisible(false)]
    public class ValidateLicenseException : LicenseException
    {
        public ValidateLicenseException(String message) : base(message)
        {
        }
        public ValidateLicenseException(String message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    [ComVisible(false)]
    public class ActivateLicenseException : LicenseException
    {
        public ActivateLicenseException(String message): base(message)
        {
        }
        public ActivateLicenseException(String message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
    #endregion exception classes
}
