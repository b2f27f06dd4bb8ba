/*
 * Retrieves the Exchange contacts, emails, tasks or appointments that match a query, and can
 * publish them as a dataset. It can also save attachments and expand recurring appointments
 * between two dates. DescribeStep passes the two recurrence dates through GetDateTime for display.
 * Execute builds the attachment and recurrence options once, before Connection.Run performs the
 * search.
 */
using System.Collections.Generic;
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Data;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Resources.Plugins.Email;
using AutoMate.Utilities.v10;
using System;

namespace AutoMate.Plugins.Email.Activities.Exchange
{
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002606,
        LabelResource = "ActivityLabelExchangeGetObjects", 
        TitleResource = "ActivityTitleExchangeGetObjects", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeGetObjects")]
    [Activity(Id = "get", BinderType = typeof(GetObjectsBinder), BelongsTo = typeof(ExchangeAction))]
    [LegacyActivity(Selector = "action")]
    public class GetObjectsActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            GetObjectsBinder activityBinder = (GetObjectsBinder)args.Binder;
           
            args.Builder.AppendFormat(R.ActivitySDExchangeGetObjects, activityBinder.ExchangeObjectType);
            args.Builder.AppendFormat(R.ActivitySDExchangeDataset, activityBinder.ExchangeObjectType, activityBinder.ResultDataset);

            // The recurrence range appears in the summary only for appointment lookups that have
            // Reoccurrences set to true.
            if (activityBinder.ExchangeObjectType == ExchangeObjectType.Appointment)
            {
                if (activityBinder.Reoccurrences == true)
                {
                    args.Builder.AppendFormat(R.GetReoccurrence, GetDateTime(activityBinder.StartDate), GetDateTime(activityBinder.EndDate));
                }
            }

            if (activityBinder.ConnectionType == ConnectionType.Host)
            {
                args.Builder.AppendFormat(R.ActivitySDExchangeEmail, activityBinder.EmailAddress);
            }
            else
            {
                args.Builder.AppendFormat(R.ActivitySDExchangeSession, activityBinder.SessionName);
            }
        }

        /// <summary>
        /// Turns a 45-character stored date into DateTime text in the current culture's format, for
        /// the summary only. An input of any other length, or any parsing failure, is returned
        /// unchanged.
        /// </summary>
        public string GetDateTime(string date)
        {
            try 
            {
                if (date.Length == 45)
                {
                    // The parts are read at fixed offsets: year at 12-15, month at 17-18, day at
                    // 20-21, hour at 35-36, minute at 38-39 and second at 41-42. Suppose those
                    // slices read 2024, 03, 07, 14, 05 and 09. The method then builds 7 March 2024
                    // 14:05:09 and formats it with ToString.
                    int year = Convert.ToInt32(date.Substring(12, 4));
                    int month = Convert.ToInt32(date.Substring(17, 2));
                    int day = Convert.ToInt32(date.Substring(20, 2));
                    int hour = Convert.ToInt32(date.Substring(35, 2));
                    int minute = Convert.ToInt32(date.Substring(38, 2));
                    int second = Convert.ToInt32(date.Substring(41, 2));

                    System.DateTime dateTime = new System.DateTime(year, month, day, hour, minute, second);
                    return dateTime.ToString();
                }
                return date;
            }
            catch
            {
                // This path catches non-numeric slices, out-of-range parts such as month 13, and a
                // null date, whose Length throws. A bad value therefore never breaks the summary,
                // and a null input comes back as null.
                return date;
            }
        }

        public override void Execute(ExecuteArgs args)
        {
            GetObjectsBinder bind = (GetObjectsBinder)args.Binder;
            List<Property> properties = new List<Property>(bind.ObjectProperties);
            // The options are built outside the callback, so one object carries both the
            // attachment handling and the recurrence range into whichever Get call runs.
            Constructs.AttachmentOptionsConstruct options = Connection.GetAttachmentOptions(bind.SaveAttachments, bind.SaveMode, bind.AttachDestination);
            // The recurrence construct is attached whatever the object type is; Execute does not
            // check the type first.
            options.ReOcurrenceConstruct = new Constructs.ReOcurrenceConstruct { ReOcurrence = bind.Reoccurrences, StartDate = bind.StartDate, EndDate = bind.EndDate };
            Connection.Run(args, c =>
            {
                System.Collections.IEnumerable found;
                // Any type other than Contact, Email or Task is fetched as appointments.
                if (bind.ExchangeObjectType == ExchangeObjectType.Contact)
                    found = c.ExchangeServer.GetContacts(properties, bind.Query, options);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Email)
                    found = c.ExchangeServer.GetEmails(properties, bind.Query, options);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Task)
                    found = c.ExchangeServer.GetTasks(properties, bind.Query, options);
                else
                    found = c.ExchangeServer.GetAppointments(properties, bind.Query, options);
                // Without a dataset name the search still runs, but its results are dropped.
                if (!string.IsNullOrWhiteSpace(bind.ResultDataset))
                    args.Context.SetDataset(bind.ResultDataset, found);
            });
        }
    }
}
