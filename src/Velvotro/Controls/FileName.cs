/*
 * Keeps the name string passed to the constructor in a private field.
 */
namespace Velvotro.Controls
{
    internal class FileName
    {
        private string _name;

        public FileName(string name)
        {
            _name = name;
        }
    }
}
