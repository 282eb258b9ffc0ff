using System;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    public class MasterDetailPageViewMenuItem
    {
        private string imagePath;


        public MasterDetailPageViewMenuItem()
        {
        }

        /// <summary>
        /// Gets or sets the menu item id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the menu item title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the menu item image path.
        /// </summary>
        public string ImagePath
        {
            // On iOS the stored path gets a "128/" prefix on every read, and other platforms
            // return it unchanged, so callers should set the bare relative path.
            get => (Device.RuntimePlatform == Device.iOS ? "128/" : string.Empty) + imagePath; set => imagePath = value;
        }

        /// <summary>
        /// Gets or sets the menu item target type.
        /// </summary>
        public Type TargetType { get; set; }
    }
}
