using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    /// <summary>
    /// Base class for all view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Rised when a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the Proeprty Changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // No subscribers means a null event, so nothing is raised.
            if (PropertyChanged == null)
            {
                return;
            }
            
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the Proeprty Changed event.
        /// </summary>
        /// <param name="propertyExpression">A lambda expression the desribes the property (i.e, () => this.propertyName).</param>
        protected void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Only a member access such as () => Name works; any other lambda body makes this cast
            // throw.
            NotifyPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>
        /// Sets the given field to the new value. The field must be already set once. It raises raises the PropertyChanged event if the oldvalue differs to the new one.
        /// </summary>
        /// <param name="field">A reference to the field that serves as value store.</param>
        /// <param name="value">The new value to set</param>
        /// <param name="propertyName">(optional) The name of the property</param>
        protected void SetNotifyingProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Null replacing null counts as unchanged, and Equals is never called on a null value.
            if (value == null && field == null)
            {
                return;
            }

            // Equality uses the new value's Equals; a null value replacing a non-null field counts
            // as a change.
            if (value != null && value.Equals(field))
            {
                return;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
        }

        public void ShowMessage(string message)
        {
            // The toast is shown on the main thread, so this may be called from background
            // threads.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IToast>().LongAlert(message);
            });
        }
    }
}
