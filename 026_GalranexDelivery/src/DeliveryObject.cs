/*
 * Declares the callback signature for logging delivery messages with their sender.
 */
using Galranex.Internet;

namespace Galranex.Delivery
{
	public delegate void LogDeliveryDelegate(object sender, string msg);
}
