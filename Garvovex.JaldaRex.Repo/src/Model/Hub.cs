/*
 * A Hub has a name, description and host address, and owns a list of HubDestination entries. The
 * add and remove methods keep the list and each destination's Hub reference in step.
 * GetQrsEndpoint builds an HTTPS endpoint from Address.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Hub
    {
        public Hub()
        {
            HubDestinations = new List<HubDestination>();
        }

        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual string Address { get; set; }

        public virtual IList<HubDestination> HubDestinations { get; set; }

        public virtual void AddHubDestination(HubDestination hd)
        {
            // Adding an entry already in the list does nothing, not even reassigning hd.Hub.
            if (HubDestinations.Contains(hd)) return;

            HubDestinations.Add(hd);
            hd.Hub = this;
        }

        public virtual void RemoveHubDestination(HubDestination hd)
        {
            // hd.Hub is cleared even when hd was not in the list.
            HubDestinations.Remove(hd);
            hd.Hub = null;
        }

        public virtual string GetQrsEndpoint(int port)
        {
            // For port 4242 the result uses the scheme https, Address as host, port 4242 and the
            // path /qrs.
            return string.Format("https://{0}:{1}/qrs", Address, port);
        }
    }
}
