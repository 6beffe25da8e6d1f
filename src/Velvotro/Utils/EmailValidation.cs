/*
 * The email check of the sign-in and registration forms: a name, an @, and a domain with a dot,
 * with no spaces.
 */
using System.Text.RegularExpressions;

namespace Velvotro.Utils
{
    public static class EmailValidation
    {
        public static Regex BuildRegex()
        {
            return new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);
        }
    }
}
