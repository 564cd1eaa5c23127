/*
 * Autofac module that registers the shared string cipher and the messaging connection, each as a
 * single instance for the container's lifetime.
 */
using Autofac;
using Garvovex.JaldaRex.Common.Messaging;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Common
{

    public class CommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One cipher instance is shared as both IStringCipher and IIxroRaStringCipher, so
            // both see the same passphrase.
            builder
                .Register(c => new AESStringCipher("<PASSPHRASE_PLACEHOLDER>"))
                .As<IStringCipher>()
                .As<global::Engine.Navigator.IxroRa.IIxroRaStringCipher>()
                .SingleInstance();

            // Communication is created once, Connect runs when it is first activated, and the same
            // connected instance serves both interfaces.
            builder.RegisterType<Communication>()
                .As<ICommunication>()
                .As<ICommunicationConnection>()
                .OnActivating(args => args.Instance.Connect())
                .SingleInstance();
        }
    }
}
