/*
 * Describes one message as plain settable properties with no constructor, so its string fields
 * start as null and its flags as false.
 */
namespace AutoMate.Plugins.Email.Constructs {
  public class MessageConstruct {
    public string Subject { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string CC { get; set; }
    public string BCC { get; set; }
    public string ReplyTo { get; set; }
    public string AttachmentPath { get; set; }
    public string XMailer { get; set; }
    public bool IsHTML { get; set; }
    public string Body { get; set; }
    public bool IsBodyFile { get; set; }
    public bool IsDeliveryReceiptRequested { get; set; }
    public bool IsReadReceiptRequested { get; set; }
    /// <summary>
    /// Importance and Sensitivity stay strings here, and this class converts neither of them to the
    /// Exchange enums.
    /// </summary>
    public string Importance { get; set; }
    public string Sensitivity { get; set; }
    public bool IsInline { get; set; }
    public string MessageSaveFileName { get; set; }
    public string CustomHeaders { get; set; }
  }
}
