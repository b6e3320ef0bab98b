/*
 * Converts Exchange inbox rules between Independentsoft.Exchange types and the program's internal
 * mail-rule objects, in both directions. The rule and each of its parts (conditions, exceptions
 * and actions) have one method for each direction, so a whole rule conversion can be built from
 * the part conversions.
 */
using NLog;
using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.ExchangeWS.MailRules
{
    public interface IMailRulesBuilder
    {
        /// <summary>
        /// The global:: qualification makes Rule and the other names resolve to Independentsoft
        /// types even where the internal namespaces imported above hold types with the same names.
        /// </summary>
        InternalMailRule CreateInternalMailRule(global::Independentsoft.Exchange.Rule rule);
        MailRuleConditions CreateInternalMailRuleConditions(global::Independentsoft.Exchange.RuleConditions conditions);
        MailRuleExceptions CreateInternalMailRuleExceptions(global::Independentsoft.Exchange.RuleExceptions exceptions);
        MailRuleActions CreateInternalMailRuleActions(global::Independentsoft.Exchange.RuleActions actions);
        /// <summary>
        /// From here the direction reverses, turning internal objects back into Independentsoft
        /// types.
        /// </summary>
        global::Independentsoft.Exchange.Rule CreateMailRule(InternalMailRule internalMailRule);
        global::Independentsoft.Exchange.RuleConditions CreateMailRuleConditions(MailRuleConditions internalConditions);
        global::Independentsoft.Exchange.RuleExceptions CreateMailRuleExceptions(MailRuleExceptions internalExceptions);
        global::Independentsoft.Exchange.RuleActions CreateMailRuleActions(MailRuleActions internalActions);
    }
}
