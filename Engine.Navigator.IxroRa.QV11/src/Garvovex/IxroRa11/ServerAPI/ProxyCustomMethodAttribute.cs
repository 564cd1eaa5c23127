/*
 * Defines an empty marker attribute that carries no data.
 */
using System;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal class ProxyCustomMethodAttribute : Attribute
	{
		public ProxyCustomMethodAttribute()
		{
		}
	}
}
