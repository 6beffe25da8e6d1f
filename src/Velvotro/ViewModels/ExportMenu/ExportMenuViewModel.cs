/*
 * Keeps the export menu's title as the upper-cased format text followed by a size summary, updated
 * from ExportChangedMessage. The title stays at its initial "SVG 50" until Init registers the
 * handler and a message arrives. Dispose removes the registration.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Messages;

namespace Velvotro.ViewModels.ExportMenu
{
    public class ExportMenuViewModel : ViewModelBase
    {
        #region Fields

        private string _title = "SVG 50";

        #endregion Fields

        #region Properties

        public string Title
        {
            get => _title;
            private set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        #endregion Properties

        #region Methods

        public void Init()
        {
            Messenger.Default.Register<ExportChangedMessage>(this, ExportChanged);
        }

        public void Dispose()
        {
            Messenger.Default.Unregister<ExportChangedMessage>(this);
        }

        private void ExportChanged(ExportChangedMessage message)
        {
            var sizes = message.Sizes.Select(s => s.Size).ToArray();
            string sizesText;

            // One size prints as is, with an "x" suffix when it is 8 or less, so 4 gives "4x" and
            // 50 gives "50". Two sizes are listed, as in "16, 32". Three or more show the smallest
            // and largest joined by the separator, so 16, 32, 64 give "16˽64". An empty array also
            // reaches the default branch, where Min throws InvalidOperationException.
            switch (message.Sizes.Length)
            {
                case 1:
                    sizesText = sizes[0] <= 8 ? sizes[0] + "x" : sizes[0].ToString();
                    break;
                case 2:
                    sizesText = $"{sizes[0]}, {sizes[1]}";
                    break;
                default:
                    sizesText = $"{sizes.Min()}˽{sizes.Max()}";
                    break;
            }

            Title = message.Format.ToString().ToUpper() + " " + sizesText;
        }

        #endregion Methods
    }
}
