namespace LogListener2
{
	using System;
	using System.Net;
	using System.Net.Sockets;

	class PortListener
	{
		[STAThread]
		static void Main(string[] args)
		{
		    Console.Write("Listen to which port ? ");
			string sport= Console.ReadLine();
			// The same port number is parsed again for the endpoint below, and a non-numeric entry
			// throws here before anything is bound.
			UdpClient listener=new UdpClient(int.Parse(sport));
			IPEndPoint rep=new IPEndPoint(IPAddress.Any, int.Parse(sport));
            ListInfoPartie LPartie=new ListInfoPartie();


			while(true)//Because U need to listen more that one game
			{
            Console.WriteLine("Wait Log");
			// Receive blocks until a datagram arrives and overwrites rep with the sender, so each
			// report carries the address of the player who sent it.
			byte[] receive_bytes = listener.Receive(ref rep);
            InfoPartie InfoGame=new InfoPartie(receive_bytes, rep.Address);
            LPartie.Add(InfoGame);
            } // End While of the game

		}
    }

	/* Return by the Getstat the Server */
	public class LogStatTeamStruct
	{
       public byte	Team;
       public byte  NbPlayers;	/* BTW Crap not the good info :x*/
	   public byte  Lives;
	   public byte  RespawTime;
       public string [] PlayersName;

	public string sTeam
	{
	get
	  {	   
       if(Team==0)		return "SPY";
	   if(Team==1)      return "MERC";
	   return ""; 
	  }
	}

	public string sLives
	{
	get
	  {
      // Any value above 10 is shown as unlimited lives, so 11 and 255 both print "Inf".
      if(Lives>10)   return "Inf";
	  else return Lives.ToString();
	  }
	}
	
	/* For The logs */
	public override string ToString()
	{
	string s;//No need to verif sec if there is no playernameX that mean that he's not here
    s="[TEAMINFO"+sTeam+"]\n";
	s=s+"NbPlayers="+NbPlayers.ToString()+"\n";
	s=s+"Lives="+sLives+"\n";
	s=s+"RespawnTime="+RespawTime.ToString()+"\n";
			
	s=s+"PlayersName1="+ PlayersName[0]+"\n";
	s=s+"PlayersName2="+ PlayersName[1]+"\n";
	s=s+"PlayersName3="+ PlayersName[2]+"\n";
	return	s;
	}

	} // End of The Class

	/* Strcut Returned for the Get_Stats about the player */
	public class LogStatplayerStruct
	{
	public string PlayerName;
	public bool   Server;
	public byte   Team;
	public byte   Died;
	public byte   Kills;
	public byte   Objectives;

	public string sTeam
	{
	get
	  { 
	   if(Team==0)		return "SPY";
	   if(Team==1)        return "MERC";
	   // The team checks come first, so a server that sits in team 0 or 1 is shown under that
	   // team, not as a dedicated server.
	   if(Server)       return "DEDICATEDServer";
	   return "SPECTATOR"; 
	  }
	}
	 
	public override string ToString()
	{
    string s="";
	s="Server="+Server.ToString()+"\n";
	s=s+"PlayerName="+PlayerName+"\n";
	s=s+"Team="+sTeam+"\n";
	s=s+"Died="+Died.ToString()+"\n";
	s=s+"Kills="+Kills.ToString()+"\n";
	s=s+"Objectives="+Objectives.ToString()+"\n";
	return	s;
	}
	} // End of The Class
	public partial class InfoPartie
	{
		private DateTime TimeBeginMatch;
		private bool Alternate;
		private string MapName;
		private byte GameMode;
		private byte NbObjectif;
		private int TimeLimit;
        private LogStatTeamStruct[] LogStatTeam;
		private LogStatplayerStruct[] LogStatPlayer;

		private sbyte	MatchFinish;	// if -1 the game return to lobby ?, 0= Spies and 1 = Mercs
		protected int	PlayedTime;
		private int     LastObjectiveTimeTaken;

		public System.Collections.ArrayList IPJoueur = new System.Collections.ArrayList();
		public System.Collections.ArrayList PlayerName = new System.Collections.ArrayList();


		/************************  Acesseurs***********************/
		public string sTimeLimit
		{
		get
		  {
		  if(TimeLimit==0)   return "Inf";
		  return TimeLimit.ToString();
		  }
		}

		public string Mode
		{
		get
		  {
		  if(GameMode==5)    return "Story";
          if(GameMode==4)    return "Diskhunt";
		  if(GameMode==6)    return "DeathMatch";
		  return "";
		  }
		}

		public string ServerName
		{
		get 
		  {
			return LogStatPlayer[0].PlayerName;
		  }
		}
		public string EndType
		{
		get
		  {		   
		  // Any value of 0 or more counts as finished, -1 as a return to the lobby, and anything
		  // below -1 as a quit.
		  if(MatchFinish>=0)    return "Finished";
          if(MatchFinish==-1)   return "ReturnToLobby";
		  return "Quit";
		  }
		}

		public string TeamWin
		{
		get
		  {		   
		  if(MatchFinish==0)    return "SPY";
		  if(MatchFinish==1)    return "MERC";
		  return "None";
		  }
		}

		public int NbPlayers
		{
		get
			{
				int NbPlayers;
				NbPlayers=LogStatTeam[0].NbPlayers+LogStatTeam[1].NbPlayers;
				// For example, team counts of 2 and 2 plus a dedicated server with team 255 give
				// 5.
				if(LogStatPlayer[0].Team==255 && LogStatPlayer[0].Server)
					NbPlayers++;
					/*a dedicatedserver IS counted IN the onlineinfo BUT NOT 
					in the getstat : but to make it count as a player is 
					actually better for some purposes (kills etc) */
				return NbPlayers;
			}
		}
		
		public string FileName
		{
		get
		  {
		   // Reports from the same server that start in the same minute append to the same file.
		   return "Game_"+FileNamePart(ServerName)+"_"+TimeBeginMatch.ToString("yyyyMMdd")+"_"+TimeBeginMatch.ToString("HHmm");
		  }
		}

		private static string FileNamePart(string s)
		{
		   // A name such as "a/b" becomes "a_b"; null passes through unchanged.
		   if(s==null) return s;
		   foreach(char c in System.IO.Path.GetInvalidFileNameChars())
			   s=s.Replace(c,'_');
		   return s;
		}
		/*****************  Initialisation  ***********************/		
		public InfoPartie()
		{
		   LogStatTeam=new LogStatTeamStruct[2];
		   // There are five player slots and three names per team, matching the fixed indices that
		   // ToString reads.
		   LogStatPlayer=new LogStatplayerStruct[5];
		   LogStatPlayer[0]=new LogStatplayerStruct();
		   LogStatPlayer[1]=new LogStatplayerStruct();
		   LogStatPlayer[2]=new LogStatplayerStruct();
		   LogStatPlayer[3]=new LogStatplayerStruct();
		   LogStatPlayer[4]=new LogStatplayerStruct();

		   LogStatTeam[0]=new LogStatTeamStruct();
		   LogStatTeam[1]=new LogStatTeamStruct();
		   LogStatTeam[0].PlayersName=new string[3];
		   LogStatTeam[1].PlayersName=new string[3];
		}

		/************************ Random *************************/
		public void LogInFileTXT()
		{
			// AppendText creates the file if needed, and every merged report appends a full match
			// block.
			System.IO.StreamWriter file=System.IO.File.AppendText(FileName+".txt");
			file.Write("IP Joueur :"+IPJoueur[IPJoueur.Count-1].ToString()+" - "+PlayerName[PlayerName.Count-1]+"\n");
			file.Write(this.ToString());
			file.Close();
		}

		/*********************  Overloading************************/
		/* For The logs */
		public override string ToString()
		{
		string s;
		s=">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>\n";
		s+="[MATCHINFO]\n";
		s=s+"NewGame="+TimeBeginMatch.ToString()+"\n";
		s=s+"ServerName="+ServerName+"\n";
		s=s+"Map="+MapName+"\n";
		s=s+"Alternate="+Alternate.ToString()+"\n";
        	s=s+"Mode="+Mode+"\n";
		s=s+"NbObjectives="+NbObjectif.ToString()+"\n";
		s=s+"TimeLimit="+sTimeLimit+"\n";
		s+=LogStatTeam[0].ToString();
		s+=LogStatTeam[1].ToString();
		if(NbPlayers>0)
			  {
				s+="[PLAYER0]\n";
			    s+=LogStatPlayer[0].ToString();

				if(NbPlayers>1)
					{
					 s+="[PLAYER1]\n";
					 s+=LogStatPlayer[1].ToString();

					 if(NbPlayers>2)
						{
						 s+="[PLAYER2]\n";
						 s+=LogStatPlayer[2].ToString();

						 if(NbPlayers>3)
						   {
							s+="[PLAYER3]\n";
							s+=LogStatPlayer[3].ToString();
							// The fifth player slot is printed only for a fifth player, such as
							// the dedicated server that NbPlayers counts as one extra.
							if(NbPlayers>4)
							{
							s+="[PLAYER4]\n";
							s+=LogStatPlayer[4].ToString();
							}
							   }  //Player3
                        }  //Player2
                    }  //Player1
            }  //Playersname
        	s+="[ENDGAME]\n";
		s=s+"MatchFinished="+EndType+"\n";
		s=s+"Victory="+TeamWin+"\n";
        s=s+"PlayedTime="+PlayedTime.ToString()+"\n";
        s=s+"LastObjectiveTimetaken="+LastObjectiveTimeTaken.ToString()+"\n";
        s+="<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<\n";

		return	s;
		}

	public override bool Equals(object o)
	{
	InfoPartie Object = (InfoPartie)o;
	if(ServerName!=Object.ServerName)   return false;
	if(MapName!=Object.MapName)         return false;
    if(NbPlayers!=Object.NbPlayers)     return false;
	
	// A report whose first IP is already recorded for this game is treated as a different game, so
	// the same player is never merged twice.
	for(int i=0;i<IPJoueur.Count;i++)
       if(((System.Net.IPAddress)IPJoueur[i]).Address==((System.Net.IPAddress)Object.IPJoueur[0]).Address)   return false;
      return true;
	}

	public static bool operator == (InfoPartie o1, InfoPartie o2)  
	{
       return (o1.Equals( o2 ));
	}
	public static bool operator != (InfoPartie o1, InfoPartie o2)  
	{
       return ! (o1.Equals( o2 ));
	}	

	public override int GetHashCode() 
	{
		return base.GetHashCode ();
	}

	} // End Of the Class

	/*  Here a little Class usefull to get all the game properly */
	public class ListInfoPartie
	{
		System.Collections.ArrayList AllPartie = new System.Collections.ArrayList();
		
		public ListInfoPartie()
		{
		}

		/* Returns the position of the matching game in the Array, or -1 if there is none */
		public int Contains(InfoPartie _Info)
		{
		int i=0;
		foreach(InfoPartie Info in AllPartie)
			{
			if(Info==_Info)
				{
				// Matching has a side effect: the new sender's IP and name are recorded on the stored
				// game before its index is returned.
				Info.IPJoueur.Add(_Info.IPJoueur[0]);   //We add the new ip
				Info.PlayerName.Add(_Info.PlayerName[0]);   //and the new player's name
				return i;
				}
			i++;
			}
		return -1;
		}
		
	
		public void Add(InfoPartie _Info)
		{
		int i;
		// Contains runs first so a matched report updates the stored game, and only the stored
		// game is written to the file.
		i=Contains(_Info);
		if(i<0)
			i=AllPartie.Add(_Info);
		((InfoPartie)AllPartie[i]).LogInFileTXT();
		}
	}

}
