/*
 * The messages the app's screens send one another, with the members their receivers read.
 */
using System.Windows.Media;
using Velvotro.Interfaces;

namespace Velvotro
{
    /// <summary>
    /// Sent by the navbar when a platform or category is chosen.
    /// </summary>
    public class CategoryChangedMessage
    {
        public PlatformType SelectedPlatform { get; }
        public string SelectedCategory { get; }

        public CategoryChangedMessage(PlatformType selectedPlatform, string selectedCategory)
        {
            SelectedPlatform = selectedPlatform;
            SelectedCategory = selectedCategory;
        }
    }

    /// <summary>
    /// Sent when a collection of the list is chosen; the icon grid then shows its icons.
    /// </summary>
    public class CollectionSelectedMessage
    {
        public Collection Collection { get; }

        public CollectionSelectedMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    public class ColorChangedMessage
    {
        public Color Color { get; }

        public ColorChangedMessage(Color color)
        {
            Color = color;
        }
    }

    /// <summary>
    /// An export format and its sizes; the first size's unit is the exporter's.
    /// </summary>
    public class ExportChangedMessage
    {
        public FormatType Format { get; }
        public ExportSize[] Sizes { get; }

        public ExportChangedMessage(FormatType format, ExportSize[] sizes)
        {
            Format = format;
            Sizes = sizes;
        }
    }

    public class ExportSize
    {
        public int Size { get; }
        public bool IsAbstract { get; }

        public ExportSize(int size, bool isAbstract)
        {
            Size = size;
            IsAbstract = isAbstract;
        }
    }

    public class NewCollectionMessage
    {
    }

    public class DeleteCollectionMessage
    {
        public Collection Collection { get; }

        public DeleteCollectionMessage(Collection collection)
        {
            Collection = collection;
        }
    }

    public class DeleteIconFromCollectionMessage
    {
        public Icon Icon { get; }
        public Collection Collection { get; }

        public DeleteIconFromCollectionMessage(Icon icon, Collection collection)
        {
            Icon = icon;
            Collection = collection;
        }
    }

    /// <summary>
    /// Icons for the collection of that id; only its tile adds them.
    /// </summary>
    public class NewUserIconsForCollectionMessage
    {
        public string CollectionID { get; }
        public Icon[] Icons { get; }

        public NewUserIconsForCollectionMessage(string collectionId, Icon[] icons)
        {
            CollectionID = collectionId;
            Icons = icons;
        }
    }

    /// <summary>
    /// SVG files dropped on the main window, for the selected collection.
    /// </summary>
    public class AddUserIconsToCollectionMessage
    {
        public string[] Files { get; }

        public AddUserIconsToCollectionMessage(string[] files)
        {
            Files = files;
        }
    }

    /// <summary>
    /// Asks for the sign-in screen.
    /// </summary>
    public class RequireLoginMessage
    {
    }

    /// <summary>
    /// A failure to show the user: its title, what went wrong and what to do.
    /// </summary>
    public class ErrorMessage
    {
        public string Title { get; }
        public string Message { get; }
        public string Hint { get; }

        public ErrorMessage(string title, string message, string hint)
        {
            Title = title;
            Message = message;
            Hint = hint;
        }
    }
}

namespace Velvotro.Messages.Authorization
{
    /// <summary>
    /// Each asks the sign-in area (Login2Control) to show its screen.
    /// </summary>
    public class NeedToShowLogin
    {
    }

    public class NeedToShowRegister
    {
    }

    public class NeedToShowAccount
    {
    }

    public class NeedToShowAuthentification
    {
    }
}
