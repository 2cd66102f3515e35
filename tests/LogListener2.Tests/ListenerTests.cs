/*
 * Tests the listener both directly and end to end. Reports are written with BinaryWriter in the
 * order InfoPartie reads them. They are then parsed, gathered through ListInfoPartie, or sent over
 * UDP to the program running as a child process, and the text it writes is checked. Each test
 * changes the process-wide current directory, so tests must not run in parallel.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization=true)]

namespace LogListener2.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using Xunit;

	/* Game files land in the working folder: each test has its own temporary one */
	public class ListenerTests
	{
		static readonly DateTime Start=new DateTime(2026,12,13,20,30,0);
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own new temporary
		/// folder.
		/// </summary>
		readonly string Folder=Directory.CreateTempSubdirectory().FullName;

		public ListenerTests()
		{
			Environment.CurrentDirectory=Folder;
		}

		/* A report in the layout the game sends: two teams, five player slots */
		static byte[] Report(string Sender="Sam", string Server="Srv", DateTime? Begin=null, byte Mode=5, byte Spies=2, byte Mercs=2,
			bool Dedicated=false, sbyte Finish=1, byte Lives=3, int TimeLimit=20)
		{
			MemoryStream Stream=new MemoryStream();
			BinaryWriter w=new BinaryWriter(Stream);
			w.Write(Sender); w.Write((Begin ?? Start).Ticks); w.Write(true); w.Write("Dock");
			w.Write(Mode); w.Write((byte)3); w.Write(TimeLimit);
			// Team 0 is logged as SPY and team 1 as MERC. Each block is team number, player count,
			// lives and respawn time, followed by three names.
			w.Write(new byte[]{0,Spies,Lives,10}); w.Write("Ann"); w.Write("Bob"); w.Write("");
			w.Write(new byte[]{1,Mercs,Lives,10}); w.Write("Cid"); w.Write(""); w.Write("");
			for(int i=0;i<5;i++)
			{
				w.Write(i==0 ? Server : "P"+i); w.Write(i==0 && Dedicated);
				// Each slot writes team, died, kills and objectives. Slot 3 gives team 1 (MERC),
				// died 3, kills 7 and objectives 3. A dedicated server's slot 0 gets team 255.
				w.Write(new byte[]{(byte)(i==0 && Dedicated ? 255 : i%2),(byte)i,(byte)(i+4),(byte)i});
			}
			w.Write(Finish); w.Write(1200); w.Write(900);
			return Stream.ToArray();
		}

		static string FileOf(DateTime Begin, string Server="Srv")
		{
			// The file name is the server name plus the begin time formatted as yyyyMMdd_HHmm, so
			// a begin at 20:30 ends in _2030.
			return File.ReadAllText("Game_"+Server+"_"+Begin.ToString("yyyyMMdd_HHmm")+".txt");
		}

		[Fact]
		public void ProgramLogsAReportSentToItsPort()
		{
			// Binding port 0 lets the system pick a free port. The probe is closed so the listener
			// can take that port.
			UdpClient Probe=new UdpClient(0);
			int Port=((IPEndPoint)Probe.Client.LocalEndPoint).Port;
			Probe.Close();
			ProcessStartInfo Info=new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LogListener2.dll"));
			Info.WorkingDirectory=Folder;
			Info.RedirectStandardInput=true;
			Info.RedirectStandardOutput=true;
			Process Listener=Process.Start(Info);
			try
			{
				Listener.StandardInput.WriteLine(Port);
				// The prompt has no line break after it, so it shares a line with the first "Wait
				// Log".
				Assert.Equal("Listen to which port ? Wait Log", Listener.StandardOutput.ReadLine());
				new UdpClient().Send(Report(), Report().Length, "127.0.0.1", Port);
				// A second "Wait Log" shows the report was handled and written, so the file can be
				// read once the process is killed.
				Assert.Equal("Wait Log", Listener.StandardOutput.ReadLine());
			}
			finally
			{
				Listener.Kill();
			}
			string Log=FileOf(Start);
			Assert.StartsWith("IP Joueur :127.0.0.1 - Sam\n", Log);
			foreach(string Line in new string[]{"ServerName=Srv","Map=Dock","Alternate=True","Mode=Story","NbObjectives=3","TimeLimit=20",
				"[TEAMINFOSPY]\nNbPlayers=2\nLives=3\nRespawnTime=10\nPlayersName1=Ann\nPlayersName2=Bob\nPlayersName3=\n",
				"[TEAMINFOMERC]\nNbPlayers=2\n","[PLAYER3]\nServer=False\nPlayerName=P3\nTeam=MERC\nDied=3\nKills=7\nObjectives=3\n",
				"Victory=MERC","PlayedTime=1200","LastObjectiveTimetaken=900"})
				Assert.Contains(Line, Log);
		}

		[Fact]
		public void ReportsOfOneMatchGatherInOneGameButNotTwiceFromOneAddress()
		{
			ListInfoPartie LPartie=new ListInfoPartie();
			IPAddress A=IPAddress.Parse("127.0.0.1"), B=IPAddress.Parse("127.0.0.2");
			LPartie.Add(new InfoPartie(Report("Sam"), A));
			LPartie.Add(new InfoPartie(Report("Max"), B));
			LPartie.Add(new InfoPartie(Report("Sam", Begin: Start.AddHours(1)), A));
			string[] Blocks=FileOf(Start).Split("IP Joueur :");
			// The first two reports have the same begin time and land in one file. Splitting on
			// the header leaves an empty first piece. The third report begins an hour later and
			// starts its own file.
			Assert.Equal(new string[]{"", "127.0.0.1 - Sam", "127.0.0.2 - Max"}, Array.ConvertAll(Blocks, b => b.Split('\n')[0]));
			Assert.StartsWith("IP Joueur :127.0.0.1 - Sam\n", FileOf(Start.AddHours(1)));
		}

		[Theory]
		[InlineData(0, 0, false, 0)]
		[InlineData(1, 0, false, 1)]
		[InlineData(1, 1, false, 2)]
		[InlineData(2, 1, false, 3)]
		[InlineData(2, 2, false, 4)]
		[InlineData(2, 1, true, 4)]
		[InlineData(2, 2, true, 5)]
		public void PlayerBlocksFollowTheNumberOfPlayers(byte Spies, byte Mercs, bool Dedicated, int Blocks)
		{
			string Log=new InfoPartie(Report(Spies: Spies, Mercs: Mercs, Dedicated: Dedicated), IPAddress.Loopback).ToString();
			// [PLAYERi] must appear exactly for i below Blocks. For example, 2 spies, 1 merc and a
			// dedicated server give blocks 0 to 3.
			for(int i=0;i<5;i++)
				Assert.Equal(i<Blocks, Log.Contains("[PLAYER"+i+"]"));
		}

		[Theory]
		[InlineData(0, "Finished", "SPY")]
		[InlineData(1, "Finished", "MERC")]
		[InlineData(-1, "ReturnToLobby", "None")]
		[InlineData(-2, "Quit", "None")]
		public void EndOfMatch(sbyte Finish, string EndType, string Victory)
		{
			string Log=new InfoPartie(Report(Finish: Finish), IPAddress.Loopback).ToString();
			// A Finish of 0 or 1 names the winning team, while -1 and -2 mean the match ended
			// without a winner.
			Assert.Contains("MatchFinished="+EndType+"\nVictory="+Victory+"\n", Log);
		}

		[Theory]
		[InlineData(4, "Diskhunt")]
		[InlineData(5, "Story")]
		[InlineData(6, "DeathMatch")]
		[InlineData(7, "")]
		public void ModeNames(byte Mode, string Name)
		{
			Assert.Contains("Mode="+Name+"\n", new InfoPartie(Report(Mode: Mode), IPAddress.Loopback).ToString());
		}

		[Fact]
		public void UnlimitedLivesAndTime()
		{
			// Lives of 11 and a time limit of 0 are both printed as Inf.
			string Log=new InfoPartie(Report(Lives: 11, TimeLimit: 0), IPAddress.Loopback).ToString();
			Assert.Contains("Lives=Inf\n", Log);
			Assert.Contains("TimeLimit=Inf\n", Log);
		}

		[Fact]
		public void SlashInServerNameBecomesUnderscoreInFileName()
		{
			new ListInfoPartie().Add(new InfoPartie(Report(Server: "a/b"), IPAddress.Loopback));
			// The slash stays in the logged ServerName but becomes an underscore in the file name.
			Assert.Contains("ServerName=a/b\n", FileOf(Start, "a_b"));
		}
	}
}
