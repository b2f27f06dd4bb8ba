/*
 * Registers the email action with the automation host. Its attributes give the tag, default
 * activity, resources and help. The class supplies the errors its steps may raise, the display
 * order of its nine activities, and a rewrite that carries older script lines onto the current
 * tag. The activities do the actual work and point back here through their BelongsTo attribute.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMate.Plugins.Email.Activities.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Actions
{
  /// <summary>
  /// Script lines whose attribute is written TIMOUT are mapped onto TIMEOUT.
  /// </summary>
  [Action(Tag = "amemail", DefaultActivity = typeof(GetAllHeadersActivity))]
  [ParameterMap(From = "TIMOUT", To = "TIMEOUT")]
  [ActionMetadata(ResourceClass = typeof(R), HelpId = 1002200, TitleResource = "ActionTitleEmail", DescriptionResource = "ActionDescriptionEmail1", LicenseId = "C30971E8-E2CA-4AA9-A720-5A43EEE4D568", KeywordsResource = "KeywordsEmail")]
  public class EmailAction : ActionInfo
  {
    /// <summary>
    /// We don't need to implement cryptography in this Action.
    /// </summary>
    public override string CryptPassphrase
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// The base list is filled first, then the four generic script errors, then one
    /// ActivityException per EmailErrors code paired with its resource message. The activities
    /// throw these same codes; for example, GetSingleMessageActivity raises MessageDoesNotExist
    /// when a message is not found.
    /// </summary>
    public override void DeclareExceptions(IList<AutoMateException> exceptions)
    {
      base.DeclareExceptions(exceptions);

      exceptions.Add(new ActionNotSupportedException());
      exceptions.Add(new MissingRequiredParameterException());
      exceptions.Add(new VariableNotFoundException());
      exceptions.Add(new VariableUpdateException());

      exceptions.Add(new ActivityException(EmailErrors.HostNotFound, R.ErrorHostNotFound));
      exceptions.Add(new ActivityException(EmailErrors.FileNotExist, R.ErrorFileNotExist));
      exceptions.Add(new ActivityException(EmailErrors.InvalidCertificate, R.ErrorInvalidCertificate));
      exceptions.Add(new ActivityException(EmailErrors.FilesNotFound, R.ErrorFilesNotFound));
      exceptions.Add(new ActivityException(EmailErrors.ConnectionRefused, R.ErrorConnectionRefused));
      exceptions.Add(new ActivityException(EmailErrors.CouldNotLogOnUser, R.ErrorCouldNotLogOnUser));
      exceptions.Add(new ActivityException(EmailErrors.WrongFromEmail, R.ErrorWrongFromEmail));
      exceptions.Add(new ActivityException(EmailErrors.TimeOut, R.ErrorTimeOut));
      exceptions.Add(new ActivityException(EmailErrors.InvalidURI, R.ErrorInvalidURI));
      exceptions.Add(new ActivityException(EmailErrors.UnauthorizedAccess, R.ErrorUnauthorizedAccess));
      exceptions.Add(new ActivityException(EmailErrors.AutoDiscoveryFailed, R.ErrorAutoDiscoveryFailed1));
      exceptions.Add(new ActivityException(EmailErrors.DefaultMailServerNotFound, R.ErrorDefaultMailServerNotFound));
      exceptions.Add(new ActivityException(EmailErrors.MessageDoesNotExist, R.ErrorMessageDoesNotExist));
      exceptions.Add(new ActivityException(EmailErrors.EmailFailed, R.ErrorEmailFailed));
    }

    /// <summary>
    /// Gives the order in which the activities are listed. GetAllHeadersActivity is the default in
    /// the Action attribute even though it sits fourth here.
    /// </summary>
    protected override Type[] GetActivityOrder()
    {
      return new Type[] { 
                typeof(CreateSessionActivity),
                typeof(EndSessionActivity),
                typeof(SendMessageActivity),
                typeof(GetAllHeadersActivity),
                typeof(GetAllMessagesActivity),        
                typeof(ArchiveAllMessagesActivity),         
                typeof(GetSingleMessageActivity),  
                typeof(DeleteAllMessagesActivity),
                typeof(DeleteSingleMessageActivity)};
    }

    /// <summary>
    /// Renames the AMGETEMAIL tag to AMEMAIL. Only on lines that contain AM_ERRORS, it also
    /// rewrites the codes 28043 and 28045 to 28054; the version arguments are not consulted.
    /// Replace is ordinal and case-sensitive and matches anywhere in the line, so "AMGETEMAIL ...
    /// AM_ERRORS=28045" becomes "AMEMAIL ... AM_ERRORS=28054", while a lowercase amgetemail is left
    /// unchanged. A null tagline throws.
    /// </summary>
    public override string UpgradeAML(string strTagline, int MajorVersion, int MinorVersion, int ReleaseVersion)
    {
        string strReturn = string.Empty;
        strReturn = strTagline.Replace("AMGETEMAIL", "AMEMAIL");
        if (strReturn.Contains("AM_ERRORS"))
        {
            strReturn = strReturn.Replace("28043", "28054");
            strReturn = strReturn.Replace("28045", "28054");
        }
        return strReturn;
    }
  }
}
