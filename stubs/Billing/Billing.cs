// Stands in for the platform stores' in-app billing (Google Play, App Store, ...): there is no
// store here, so each lot is quoted at the price of its config entry and every purchase answers
// unpaid. Only a test's own call may set Paid, to see the paid path; a paid lot's receipt is
// handed to the game's server.
using System;
using System.Globalization;
using BelriNex.Model.Config;
using Common.Net;

namespace BelriNex.Unity.Game.Ui.Home
{
	public static class Billing
	{
		/// <summary>
		/// The store is connected once Init ran.
		/// </summary>
		public static bool Ready { get; private set; }

		/// <summary>
		/// True while a purchase is in the store's hands.
		/// </summary>
		public static bool BillingStarted { get; private set; }

		/// <summary>
		/// Set by tests only: the next purchases are paid.
		/// </summary>
		public static bool Paid { get; set; }

		/// <summary>
		/// Raised when the store has quoted the lots' prices; this store's are known from the start.
		/// </summary>
		public static event Action OnCostsUpdated;

		public static void Init()
		{
			Ready = true;
		}

		/// <summary>
		/// After entering the game the store would hand over purchases left unfinished; there are
		/// none.
		/// </summary>
		public static void OnEntered()
		{
		}

		public static void BuyLot(RealGood? lot, Action onSuccess, Action onError, Action onDone)
		{
			BillingStarted = true;
			try
			{
				if (Paid)
				{
					// The paid lot's receipt goes to the game's server, which pays it.
					Share.Client.Purchase(UserCredentialsType.Android, lot.Value.Id);
					onSuccess();
				}
				else
					onError();
			}
			finally
			{
				BillingStarted = false;
			}
			// Done follows a paid purchase only: PaymentUtils ends the offer as bought on it.
			if (Paid)
				onDone();
		}

		/// <summary>
		/// The price the store shows for the lot: its config entry's.
		/// </summary>
		public static string GetCost(RealGood lot)
		{
			return lot.Price.ToString(CultureInfo.InvariantCulture);
		}
	}
}
