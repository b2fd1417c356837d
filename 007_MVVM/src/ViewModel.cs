/*
 * Supplies the base that raises PropertyChanged for derived view models, plus two window view
 * models that each carry a Close action a view can assign and the view model can invoke; WindowVM
 * builds on the plain base and WindowExVM on the delayed-notification one.
 */
using System;
using System.ComponentModel;

namespace MVVM
{
    /// <summary>
    /// Window View Model: Automatically handle windows Close event with Close delegate
    /// </summary>
    public class WindowVM : MVVM.ViewModels.ViewModel
    {
        /// <summary>
        /// Stays null until a view assigns it, so invoking it unassigned throws.
        /// </summary>
        public Action Close = null;
    }
    public class WindowExVM : MVVM.ViewModels.ViewModelEx
    {
        public Action Close = null;
    }
}

namespace MVVM.ViewModels
{
    /// <summary>
    /// Base ViewModel supporting PropertyChanged events
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public virtual string DisplayName { get; protected set; }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first keeps a subscriber removed on another thread
            // between the null check and the call from causing a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged == null)
                return;

            propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
