/*
 * Serializable record of one dialogue line: speaker id, portrait side and text.
 */
using System;

[Serializable]
public class DialogueData
{
	public string npcId;
	public LeftRight portraitSide;
	public string dialogue;
}
