/*
 * Registers the email plugin with the host and supplies its group name from the email resources.
 */
using AutoMate.Plugins;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Email
{
    public class EmailPlugin : PluginInfo
    {
        public override string Group
        {
            get
            {
                return Resources.Plugins.Email.R.PluginGroup;
            }
        }
    }
}
