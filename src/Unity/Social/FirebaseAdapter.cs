/*
 * Each event entry point only makes sure Init has run and ignores its arguments; Init sets a
 * static flag once, so later calls return immediately.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Social
{
	// adapter for Firebase logging event - this implementation just stub!
	public static class FirebaseAdapter
	{
		static bool _inited;

		public static void Init()
		{
			if (_inited) return;
			_inited = true;
		}

		public static void OnLogin(string userId = null)
		{
			if (!_inited) Init();
		}

		public static void OnLevelUp(int level)
		{
			if (!_inited) Init();
		}

		public static void OnPayment(int quantity)
		{
			if (!_inited) Init();
		}

		public static void OnEvent(string eventName, Dictionary<string, string> args)
		{
			if (!_inited) Init();
		}
	}
}
