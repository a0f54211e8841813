using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A team's plan of its AI: the templates of its workers, the selected one giving the ability
    /// that makes them.
    /// </summary>
    public sealed class AIBehaviorPlanComponent
    {
        public readonly TemplateSelector WorkerTemplateSelector = new TemplateSelector();

        public sealed class TemplateSelector
        {
            public readonly Template SelectedTemplate = new Template();
        }

        public sealed class Template
        {
            public AbilityAttributes Ability;
        }
    }
}
