/*
 * Message types for license events: LicenseAppliedMessage carries the parsed license and whether
 * its file was saved, the enabled and disabled messages are empty markers whose type alone is the
 * signal, and the failure message carries optional text.
 */
using Velvotro.Core.Model;

namespace Velvotro.Core.Messages
{
    public sealed class LicenseAppliedMessage
    {
        /// <summary>
        /// Разобранные данные лицензии
        /// </summary>
        public UserLicenseInfo LicenseInfo { get; }

        /// <summary>
        /// Был ли сохранен файл лицензии
        /// </summary>
        public bool Saved { get; }

        public LicenseAppliedMessage(UserLicenseInfo licenseInfo, bool saved)
        {
            this.LicenseInfo = licenseInfo;
            this.Saved = saved;
        }
    }

    public class LicenseEnabledMessage
    {

    }

    public class LicenseDisabledMessage
    {

    }

    public sealed class LicenseResponceProcessingFailedMessage
    {
        public readonly string Message;

        /// <summary>
        /// This form leaves Message null, so readers must allow for a missing reason.
        /// </summary>
        public LicenseResponceProcessingFailedMessage() : this(null)
        {
        }

        public LicenseResponceProcessingFailedMessage(string message)
        {
            this.Message = message;
        }
    }
}
