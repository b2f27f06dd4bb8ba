/*
 * Registers the Exchange action with the host. Its attributes give the tag, the default activity,
 * a parameter rename and the help, resource and license metadata. The overrides supply a fixed
 * passphrase string, the exceptions the action may raise and the order of its nine activities.
 * Each activity class names this type in its BelongsTo attribute, which is how the activities join
 * it.
 */
using System.Collections.Generic;
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Resources.Plugins.Email;

namespace AutoMate.Plugins.Email.Actions
{
    /// <summary>
    /// CreateObjectActivity is the default activity. The ParameterMap reads a step parameter named
    /// TIMOUT as TIMEOUT.
    /// </summary>
    [Action(Tag = "amexchange", DefaultActivity = typeof(CreateObjectActivity))]
    [ParameterMap(From = "TIMOUT", To = "TIMEOUT")]
    [ActionMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002600, 
        TitleResource = "ActionTitleExchange",
        DescriptionResource = "ActionDescriptionExchange1",
        KeywordsResource = "KeywordsExchange",
        LicenseId = "CC2A8B3A-ECDB-418E-92F6-FFAF3AB9A5F9",
        LicenseNeeded = LicenseType.Standard)]
    public class ExchangeAction : ActionInfo
    {
        public override string CryptPassphrase
        {
            get
            {
                return "BPAStaticPlugin";
            }
        }

        /// <summary>
        /// The base exceptions are added first. Then come the generic parameter, variable and
        /// dataset errors, and then five Exchange codes from EmailErrors, each paired with its
        /// resource message.
        /// </summary>
        public override void DeclareExceptions(IList<AutoMateException> exceptions)
        {
            base.DeclareExceptions(exceptions);
            exceptions.Add(new ActionNotSupportedException());
            exceptions.Add(new MissingRequiredParameterException());
            exceptions.Add(new VariableNotFoundException());
            exceptions.Add(new VariableUpdateException());
            exceptions.Add(new DatasetPopulationException());
            exceptions.Add(new ActivityException(EmailErrors.InvalidURI, R.ErrorInvalidURI));
            exceptions.Add(new ActivityException(EmailErrors.UnauthorizedAccess, R.ErrorUnauthorizedAccess));
            exceptions.Add(new ActivityException(EmailErrors.ExchangeObjectNotFound, R.ErrorExchangeObjectNotFound));
            exceptions.Add(new ActivityException(EmailErrors.NoExchangeObjectsFound, R.ErrorNoExchangeObjectsFound));
            exceptions.Add(new ActivityException(EmailErrors.ExchangeFailed, R.ErrorExchangeFailed));
        }

        /// <summary>
        /// The two session activities are listed ahead of the seven object activities, and each
        /// activity appears once.
        /// </summary>
        protected override System.Type[] GetActivityOrder()
        {
            return new System.Type[] {
            typeof(CreateSessionActivity),
            typeof(EndSessionActivity),
            typeof(CreateObjectActivity),
            typeof(GetObjectsActivity),
            typeof(ModifyObjectActivity),
            typeof(DeleteSingleObjectActivity),
            typeof(DeleteObjectsActivity),
            typeof(MoveSingleObjectActivity),
            typeof(MoveObjectsActivity)
            };
        }
    }
}
