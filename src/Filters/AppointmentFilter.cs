/*
 * Extends AppointmentConstruct with attachment, meeting and appointment-type fields held as empty
 * strings, and maps their names to bool or to the Exchange AppointmentType enum.
 */
using System;
using System.Linq;
using AutoMate.Plugins.Email.Constructs;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Filters {
  public class AppointmentFilter : AppointmentConstruct {
    public string HasAttachments { get; set; }
    public string IsMeeting { get; set; }
    public string AppointmentType { get; set; }

    public AppointmentFilter() {
      HasAttachments = string.Empty;
      IsMeeting = string.Empty;
      AppointmentType = string.Empty;
    }

    public override Type GetPropertyType(string propertyName) {
      if (new[] { "HasAttachments", "IsMeeting" }.Contains(propertyName)) {
        return typeof (bool);
      }

      if (propertyName.Equals("AppointmentType")) {
        return typeof (AppointmentType);
      }

      // Any other name, including a differently cased form of the three above, goes to
      // AppointmentConstruct's own mapping.
      return base.GetPropertyType(propertyName);
    }
  }
}
