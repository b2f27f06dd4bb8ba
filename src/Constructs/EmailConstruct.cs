/*
 * Holds the fields of an email message as strings, all starting empty rather than null, and uses
 * GetPropertyType to report which real type each named field stands for. The two receipt flags map
 * to bool. Importance and Sensitivity map to the Exchange Web Services enums, and any other name
 * maps to string.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Constructs {
  public class EmailConstruct {
    public string From { get; set; }
    public string To { get; set; }
    public string Cc { get; set; }
    public string Bcc { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public string Attachments { get; set; }
    public string Importance { get; set; }
    public string Sensitivity { get; set; }
    public string RequestDeliveryReceipt { get; set; }
    public string RequestReadReceipt { get; set; }
    public string ReplyTo { get; set; }

    public EmailConstruct() {
      From = string.Empty;
      To = string.Empty;
      Cc = string.Empty;
      Bcc = string.Empty;
      Subject = string.Empty;
      Body = string.Empty;
      Attachments = string.Empty;
      Importance = string.Empty;
      Sensitivity = string.Empty;
      RequestDeliveryReceipt = string.Empty;
      RequestReadReceipt = string.Empty;
      ReplyTo = string.Empty;
    }

    /// <summary>
    /// Names are matched with exact, case-sensitive equality, so "importance" falls through to
    /// string, and a null propertyName throws NullReferenceException.
    /// </summary>
    public virtual Type GetPropertyType(string propertyName) {
      if (propertyName.Equals("RequestDeliveryReceipt") || propertyName.Equals("RequestReadReceipt")) {
        return typeof (bool);
      }

      if (propertyName.Equals("Importance")) {
        return typeof (Importance);
      }

      if (propertyName.Equals("Sensitivity")) {
        return typeof (Sensitivity);
      }

      return typeof (string);
    }
  }
}
