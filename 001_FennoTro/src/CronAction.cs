/*
 * Launches its program whenever the parsed cron schedule reports it is due, checked once per
 * runner pass.
 */
using System;

using EVVOVANTools;

namespace FennoTro
{
    public class CronAction : BaseAction
    {
        protected Cron cron;

        public CronAction(String executable, String arguments, String cronString)
            : base(executable, arguments)
        {
            // Parsing happens once here; if it throws, Runner.setupActions catches the error and
            // leaves this program out.
            this.cron = Cron.parse(cronString);
        }
    

        public override void trigger()
        {
            if (this.cron.isTriggered())
            {
                EVVOVANTools.Debug.writeLine("Cron Trigger '" + this.executable + "' has been triggered", EVVOVANTools.ErrorLevel.normal);
                this.launchProcess();
            }
        }
    }
}
