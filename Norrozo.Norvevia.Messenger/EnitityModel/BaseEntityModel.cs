using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Norrozo.Norvevia.Messenger.EnitityModel
{
    /// <summary>
    /// Base class for all entity models.
    /// </summary>
    public class BaseEntityModel : INotifyPropertyChanged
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
            // A null event means no subscribers, so the call is skipped.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the Proeprty Changed event.
        /// </summary>
        /// <param name="propertyExpression">A lambda expression the desribes the property (i.e, () => this.propertyName).</param>
        protected void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The lambda body must be a member access such as () => Name, otherwise the cast
            // throws.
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
            // Both null counts as unchanged and raises nothing.
            if (value == null && field == null)
                return;

            // Compares with the new value's Equals, so a value replacing a null field always
            // notifies.
            if (value != null && value.Equals(field))
                return;
            
            // Assigned first so handlers already read the new value.
            field = value;
            NotifyPropertyChanged(propertyName);
        }

    }
}
