/*
 * Maps string keys to engine configurations. The Queue attribute sets the queue and exchange names
 * that the custom naming conventions return.
 */
using System.Collections.Generic;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Common.Messages
{
    [Queue("EngineTopicMapping_Queue", ExchangeName = "EngineTopicMapping_Exchange")]
    public class EngineTopicMappingMessage
    {
        public EngineTopicMappingMessage()
        {
            // Starting with an empty dictionary lets a new message be filled without a null check.
            EngineConfigurations = new Dictionary<string, EngineConfiguration>();
        }

        public Dictionary<string, EngineConfiguration> EngineConfigurations { get; set; }
    }
}
