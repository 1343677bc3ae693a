/*
 * Pairs a character action identifier with the action it runs.
 */
using System;

namespace NORDEVEX
{
	[Serializable]
	public class CharacterActionDefinition
	{
		public CharacterActionID actionID;
		public CharacterAction   action;
	}
}
