/*
 * Runs a robot-type bot over a battle on the client. Run starts it, subscribes to its completion
 * and returns its first used spawn point. On completion the star total is logged and the handler
 * removed.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots;
using BelriNex.Model.Types;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace BelriNex.Unity.Game
{
	public class ClientBotWrapper
	{
		private readonly Bot2 _bot;

		public ClientBotWrapper(Battle battle)
		{
			_bot = new Bot2(battle, BotType.Robot, true);
		}


		public FVector Run()
		{
			_bot.Start();
			_bot.BattleDone += BattleDone;
			return _bot.FirstUsedSpawnPoint;
		}

		private void BattleDone()
		{
			Debug.LogFormat("done, sum {0}", _bot.Battle.Summary.Stars);
			_bot.BattleDone -= BattleDone;
		}
	}
}
