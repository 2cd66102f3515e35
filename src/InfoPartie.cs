/*
 * Builds one match record from a player's binary report. BinaryReader reads each field in the
 * exact order the game writes them, so adding, removing or reordering a read shifts every field
 * after it. The sender's address and the first string become the first entries of IPJoueur and
 * PlayerName.
 */
namespace LogListener2
{
	using System;
	using System.IO;
	using System.Net;

	public partial class InfoPartie
	{
		/* Read the report sent by the game of a player */
		public InfoPartie(byte[] Data, IPAddress IP) : this()
		{
			BinaryReader Reader=new BinaryReader(new MemoryStream(Data));
			IPJoueur.Add(IP);
			PlayerName.Add(Reader.ReadString());
			TimeBeginMatch=new DateTime(Reader.ReadInt64());
			Alternate=Reader.ReadBoolean();
			MapName=Reader.ReadString();
			GameMode=Reader.ReadByte();
			NbObjectif=Reader.ReadByte();
			TimeLimit=Reader.ReadInt32();
			// Reads one block for each entry already in LogStatTeam and LogStatPlayer. The number
			// of blocks therefore comes from the lists that this() sets up, not from the data.
			// Each team block always ends with three name strings.
			foreach(LogStatTeamStruct Team in LogStatTeam)
			{
				Team.Team=Reader.ReadByte();
				Team.NbPlayers=Reader.ReadByte();
				Team.Lives=Reader.ReadByte();
				Team.RespawTime=Reader.ReadByte();
				for(int i=0;i<3;i++)
					Team.PlayersName[i]=Reader.ReadString();
			}
			foreach(LogStatplayerStruct Player in LogStatPlayer)
			{
				Player.PlayerName=Reader.ReadString();
				Player.Server=Reader.ReadBoolean();
				Player.Team=Reader.ReadByte();
				Player.Died=Reader.ReadByte();
				Player.Kills=Reader.ReadByte();
				Player.Objectives=Reader.ReadByte();
			}
			MatchFinish=Reader.ReadSByte();
			PlayedTime=Reader.ReadInt32();
			LastObjectiveTimeTaken=Reader.ReadInt32();
		}
	}
}
