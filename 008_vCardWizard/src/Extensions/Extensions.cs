/*
 * Gathers small static helpers used across the wizard. FocusExtension is an attached property that
 * lets a view model move keyboard focus by setting IsFocused and learn of focus changes, deferring
 * the focus call until a hidden element becomes visible. EDuplicateResolutionExtensions translate
 * the wizard's duplicate-handling choice into the enums of three contact libraries. The collection
 * helpers copy service and picker view models into ObservableCollection instances, and
 * GetNameFromFormat picks the first unused file name from a format string.
 */
using CardConverter4Team;
using CardDav4Team;
using CardRdo4Team;
using MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using vCardWizard.ServicesVM;

namespace vCardWizard.Extensions
{
    /// <summary>
    /// Provides FocusExtension to enable specific focus handling on target dependent object.
    /// </summary>
    public static class FocusExtension
    {
        /// <summary>
        /// The property to manage 'IsFocused' when setting at target dependent object.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool?), typeof(FocusExtension), new FrameworkPropertyMetadata(
              new PropertyChangedCallback(IsFocusedChanged)));

        /// <summary>
        /// Gets 'IsFocused' of target dependency object.
        /// </summary>
        /// <param name="element">The dependency object where 'IsFocused' is set </param>
        /// <exception cref="ArgumentNullException">
        /// Throw when the target dependency object is null
        /// </exception>
        public static bool? GetIsFocused(DependencyObject element)
        {
            // Null throws ArgumentNullException naming the parameter, instead of a
            // NullReferenceException from GetValue.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Returns null until IsFocused has been set on the element, because the property is a
            // nullable bool with no default value.
            return (bool?)element.GetValue(IsFocusedProperty);
        }

        /// <summary>
        /// Sets 'IsFocused' on target dependency object.
        /// </summary>
        /// <param name="element">The dependency object where 'IsFocused' will be set. </param>
        /// <param name="value">The boolean value to set</param>
        /// <exception cref="ArgumentNullException">
        /// Throw when the target dependency object is null
        ///</exception>
        public static void SetIsFocused(DependencyObject element, bool? value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Going through SetValue raises IsFocusedChanged whenever the new value differs from
            // the current one.
            element.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Manages the focus change on the dependent object 
        /// </summary>
        /// <param name="d">The dependency object where the event was triggert</param>
        /// <param name="e">The eventargs</param>
        private static void IsFocusedChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            // The cast requires a FrameworkElement; attaching IsFocused to any other
            // DependencyObject throws InvalidCastException here.
            var fe = (FrameworkElement)d;

            // OldValue is null on the first assignment, and that is when the GotFocus and
            // LostFocus handlers are hooked up; later true/false changes skip this block.
            if (e.OldValue == null)
            {
                fe.GotFocus += OnGotFocus;
                // The handlers write true or false back into IsFocused, so a two-way binding sees
                // the element gain and lose focus.
                fe.LostFocus += OnLostFocus;
            }

            // Focus() has no effect on an element that is not visible, so the request is retried
            // from OnIsVisibleChanged once the element appears.
            if (!fe.IsVisible)
            {
                fe.IsVisibleChanged += OnIsVisibleChanged;
            }

            // Only true requests focus; false or null leaves focus where it is. Setting true while
            // the value is already true raises no change, so a second request needs the value to
            // pass through false first.
            if (e.NewValue != null && (bool)e.NewValue)
            {
                fe.Focus();
            }
        }

        /// <summary>
        /// Eventhandler to manage gotfocus events
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="e">Eventargs</param>
        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).SetValue(IsFocusedProperty, true);
        }

        /// <summary>
        /// Eventhandler to manage lostfocus events
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="e">Eventargs</param>
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).SetValue(IsFocusedProperty, false);
        }

        /// <summary>
        /// Eventhandler to manage visibility change events and focus
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="e">Eventargs</param>
        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var fe = (FrameworkElement)sender;

            // Focus is applied only if IsFocused is still true when the element becomes visible.
            if (fe.IsVisible && (bool)fe.GetValue(IsFocusedProperty))
            {
                // Unsubscribing before Focus() stops later visibility changes from refocusing the
                // element.
                fe.IsVisibleChanged -= OnIsVisibleChanged;
                fe.Focus();
            }
        }
    }

    /// <summary> Provides extensions for the <see cref="EDuplicateResolution"/> type. </summary>
    public static class EDuplicateResolutionExtensions
    {
        /// <summary> Gets the corresponding <see cref="EConflictResolution"/> </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="EConflictResolution"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static EConflictResolution ToCardRdoEnum(this EDuplicateResolution eDR)
        {
            // Maps each member to the target member of the same name. The three target enums
            // belong to different libraries, so all three methods must be kept in step when
            // EDuplicateResolution gains a member.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return EConflictResolution.DoNotImport;

                case EDuplicateResolution.TransferAll:
                    return EConflictResolution.TransferAll;

                case EDuplicateResolution.KeepNewest:
                    return EConflictResolution.KeepNewest;

                default:
                    // Any value without a case, such as a newly added member or a cast integer,
                    // throws NotSupportedException.
                    throw new NotSupportedException();
            }
        }

        /// <summary> Gets the corresponding <see cref="CardDav4Team.EDRMethod"/>. </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="CardDav4Team.EDRMethod"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static CardDav4Team.EDRMethod ToCardDavEnum(this EDuplicateResolution eDR)
        {
            // Same three-way mapping as ToCardRdoEnum, into CardDav4Team.EDRMethod.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return CardDav4Team.EDRMethod.DoNotImport;

                case EDuplicateResolution.KeepNewest:
                    return CardDav4Team.EDRMethod.KeepNewest;

                case EDuplicateResolution.TransferAll:
                    return CardDav4Team.EDRMethod.TransferAll;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary> Gets the corresponding <see cref="CardConverter4Team.EDRMethod"/> </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="CardConverter4Team.EDRMethod"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static CardConverter4Team.EDRMethod ToCardConvertorEnum(this EDuplicateResolution eDR)
        {
            // Same mapping again, into CardConverter4Team.EDRMethod; unmapped values throw.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return CardConverter4Team.EDRMethod.DoNotImport;

                case EDuplicateResolution.KeepNewest:
                    return CardConverter4Team.EDRMethod.KeepNewest;

                case EDuplicateResolution.TransferAll:
                    return CardConverter4Team.EDRMethod.TransferAll;

                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary> Provides extensions for the List type. </summary>
    public static class ListExtensions
    {
        /// <summary> Converts the source list object into an observable collection of the generic type. </summary>
        /// <param name="list"> The list to convert. </param>
        /// <returns> Returns an observable collection of the generic type. </returns>
        public static ObservableCollection<WizardServiceVM> ToObservableCollection(this List<WizardServiceVM> list)
        {
            // Items are added one by one in list order; a null list makes the foreach throw.
            ObservableCollection<WizardServiceVM> collection = new ObservableCollection<WizardServiceVM>();
            foreach (var item in list)
                collection.Add(item);
            return collection;
        }
    }

    /// <summary> Provides extensions for the ObservableCollection type. </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary> Adds a notified list of services to the service collection. </summary>
        /// <param name="collection"> The collection to modify. </param>
        /// <param name="itemsToAdd"> The list of new elements to add. </param>
        public static void AddRange(this ObservableCollection<WizardServiceVM> collection, IEnumerable<WizardServiceVM> itemsToAdd)
        {
            // Each Add raises its own CollectionChanged event, so bound views update once per item
            // rather than once for the whole range.
            foreach (var item in itemsToAdd)
            {
                collection.Add(item);
            }
        }

        /// <summary> Clones the elements of the current collection to the new one. </summary>
        /// <param name="current"> The current collection to copy. </param>
        /// <returns> Returns the new collection. </returns>
        public static ObservableCollection<VcfPickerItemVM> CloneFileViewModels(this ObservableCollection<VcfPickerItemVM> current)
        {
            // The new collection holds the same VcfPickerItemVM instances, so an edit to an item
            // through either collection shows in both; only membership is independent.
            var newOne = new ObservableCollection<VcfPickerItemVM>();
            foreach (var item in current)
            {
                newOne.Add(item);
            }
            return newOne;
        }
    }
    /// <summary> Provides extensions for the String type. </summary>
    public static class StringExtensions
    {
        /// <summary> Gets a unique filename based on a template name. </summary>
        /// <param name="fileNameFormat"> The template name. </param>
        /// <returns> Returns a unique filename based on the template. </returns>
        public static string GetNameFromFormat(this string fileNameFormat)
        {
            // using placeholder for string.Format()
            string fileName = string.Format(fileNameFormat, "");
            // Example: with the format "C:\out\contacts{0}.vcf" the first try is contacts.vcf; if
            // that exists, contacts(1).vcf, then contacts(2).vcf, and so on until File.Exists
            // returns false.
            int i = 1;
            // file exists?
            while (File.Exists(fileName))
                // renaming
                fileName = string.Format(fileNameFormat, "(" + (i++) + ")");
            // The returned name was free when it was checked; nothing is created or reserved here.
            return fileName;
        }
    }
}
