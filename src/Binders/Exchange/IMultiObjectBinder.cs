/*
 * Gives access to a binder's Property items through an ObservableCollection, which raises change
 * notifications.
 */
using AutoMate.Plugins.Email.Datasets;
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email.Data;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public interface IMultiObjectBinder
    {
        ObservableCollection<Property> ObjectProperties { get; }
    }
}
