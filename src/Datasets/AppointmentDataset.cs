/*
 * Adds an Id string to everything AppointmentFilter carries.
 */
using AutoMate.Plugins.Email.Filters;

namespace AutoMate.Plugins.Email.Datasets {
  public class AppointmentDataset : AppointmentFilter {
    public string Id { get; set; }
  }
}
