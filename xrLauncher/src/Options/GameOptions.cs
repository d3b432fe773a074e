/*
 * Options stored in the Game section: game modes and the hash of the unpacked game.
 */
using System.Collections.Generic;
using Daltarix.Core.Settings.Infrastructure;
using xrLauncher.Models;

namespace xrLauncher.Options
{
	[DaltarixOption(SectionName = "Game")]
	public class GameOptions
	{
		public IEnumerable<GameMode> Modes
		{
			get; 
			set; 
		}

		public string GameHash { get; set; }
	}
}
