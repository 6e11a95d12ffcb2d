// Stand-in for the app store's billing service: every purchase answers unpaid, unless a test's own call
// marked that product paid.
using System;
using System.Collections.Generic;

namespace Billing
{
	public static class Store
	{
		static readonly HashSet<string> paid = new HashSet<string>();
		public static event Action<string, string> purchaseSucceededEvent;
		public static event Action<string, string> purchaseFailedEvent;

		public static bool Initialized { get; private set; }

		/// <summary>Only a test may call this: the store then answers that product paid.</summary>
		public static void SetPaid(string product, bool isPaid)
		{
			if (isPaid) paid.Add(product); else paid.Remove(product);
		}

		public static void Init() { Initialized = true; }

		public static void Purchase(string product)
		{
			if (Initialized && paid.Contains(product)) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(product, "receipt-" + product); }
			else if (purchaseFailedEvent != null) purchaseFailedEvent(product, Initialized ? "unpaid" : "billing not initialised");
		}

		/// <summary>Restores the products the store has on record as paid.</summary>
		public static void Restore()
		{
			foreach (string product in new List<string>(paid))
				if (Initialized && purchaseSucceededEvent != null) purchaseSucceededEvent(product, "receipt-" + product);
		}
	}
}
