/*
 * Holds the fields of an Exchange task as strings, each starting empty, and maps each field name
 * to the type it stands for. GetPropertyType returns DateTime for StartDate, DueDate, Reminder and
 * DateCompleted. It returns the Exchange Importance, Sensitivity and TaskStatus enums for those
 * three names, and string for every other name.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Constructs {
  public class TaskConstruct {
    public string StartDate { get; set; }
    public string DueDate { get; set; }
    public string Status { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public string Importance { get; set; }
    public string Sensitivity { get; set; }
    public string Categorize { get; set; }
    public string Reminder { get; set; }
    public string ActualWork { get; set; }
    public string TotalWork { get; set; }
    public string BillingInformation { get; set; }
    public string Company { get; set; }
    public string Mileage { get; set; }
    public string PercentComplete { get; set; }
    public string DateCompleted { get; set; }
    public string To { get; set; }
    public string Attachments { get; set; }

    public TaskConstruct() {
      StartDate = string.Empty;
      DueDate = string.Empty;
      Status = string.Empty;
      Subject = string.Empty;
      Body = string.Empty;
      Importance = string.Empty;
      Sensitivity = string.Empty;
      Categorize = string.Empty;
      Reminder = string.Empty;
      ActualWork = string.Empty;
      TotalWork = string.Empty;
      BillingInformation = string.Empty;
      Company = string.Empty;
      Mileage = string.Empty;
      PercentComplete = string.Empty;
      DateCompleted = string.Empty;
      To = string.Empty;
      Attachments = string.Empty;
    }

    /// <summary>
    /// Matching uses exact, case-sensitive equality, so "startdate" returns string. Fields that
    /// look numeric, such as PercentComplete, ActualWork, TotalWork and Mileage, also return string
    /// rather than a number type, and a null name throws NullReferenceException.
    /// </summary>
    public virtual Type GetPropertyType(string propertyName) {
      if (propertyName.Equals("StartDate") || propertyName.Equals("DueDate") || propertyName.Equals("Reminder") || propertyName.Equals("DateCompleted")) {
        return typeof (DateTime);
      }

      if (propertyName.Equals("Importance")) {
        return typeof (Importance);
      }

      if (propertyName.Equals("Sensitivity")) {
        return typeof (Sensitivity);
      }

      if (propertyName.Equals("Status")) {
        return typeof (TaskStatus);
      }

      return typeof (string);
    }
  }
}
