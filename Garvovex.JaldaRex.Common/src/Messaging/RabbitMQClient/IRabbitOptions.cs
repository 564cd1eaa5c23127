/*
 * RabbitMQ connection settings; of the four, only the virtual host can be set after construction.
 */
namespace Garvovex.JaldaRex.Common.Messaging.RabbitMQClient
{
    public interface IRabbitOptions
    {
        string RabbitHost { get; }

        string RabbitVirtualHost { get; set; }

        string RabbitUsername { get; }

        string RabbitPassword { get; }
    }
}
