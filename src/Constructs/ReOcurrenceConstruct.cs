/*
 * Holds a recurrence flag with start and end dates kept as text that starts empty, not null.
 */
namespace AutoMate.Plugins.Email.Constructs {
  public class ReOcurrenceConstruct {
    public bool ReOcurrence { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }

    public ReOcurrenceConstruct() {
      StartDate = string.Empty;
      EndDate = string.Empty;
    }
  }
}
