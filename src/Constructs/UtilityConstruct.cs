/*
 * Groups a query string, attachment options, a destination folder name and an Exchange object
 * type.
 */
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Constructs {
  public class UtilityConstruct {
    public string Query { get; set; }
    public AttachmentOptionsConstruct AttachOptions { get; set; }
    public string MoveFolder { get; set; }
    public ExchangeObjectType ObjectType { get; set; }
  }
}
