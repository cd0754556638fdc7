/*
 * Runs the lobby and match networking: the host opens a game on port 12345 and announces it over
 * LAN, while clients scan the LAN, list the hosts they find and connect to one. The host hands out
 * player ids in join order and broadcasts the player count, slot placement and chosen game
 * settings through buffered RPCs. When a player leaves, the host polls every peer and shifts
 * higher ids down to close gaps. On a level change every peer pauses networking, loads the game
 * scene, then reports in each frame until the host has heard from all players and starts the
 * selected mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine.Advertisements;


/// <summary>
/// Lives on an object kept across scene loads, so its static ids and counts carry from the menu
/// into the game scene.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Written into every listed host's game type.
    /// </summary>
    private const string typeName = "CrocantiSuperMix";
    /// <summary>
    /// Index of this peer in the 4-slot arrays; the host takes 0 and joiners get 1 to 3 from setID.
    /// </summary>
    public static int my_player_id = 0;
    public static int player_count;
    /// <summary>
    /// Each of the four entries is reset to 9 by initialize and showLobby and overwritten by
    /// placePlayers.
    /// </summary>
    public static int[] local_player_positions;
    public static bool all_players_ready;
    /// <summary>
    /// Drives Update: "lobby" polls LAN discovery, "changeLevelComplete" reports scene load every
    /// frame, and "game" stops both.
    /// </summary>
    public string mode="lobby";

    private string gameName;
    private HostData[] hostList;
    /// <summary>
    /// One table per slot, holding a "ready" flag and the player's "ip".
    /// </summary>
    public Hashtable[] players_info;

    public bool refreshing;
    public bool joining;

    /// <summary>
    /// Port for LAN discovery, separate from the game server port 12345.
    /// </summary>
    private int localPort = 25000;
    
    private bool ready;
    /// <summary>
    /// Host-side record of which ids have finished loading the game scene.
    /// </summary>
    private bool[] players_loaded;
    private bool connected;
    /// <summary>
    /// Host-side set of ids that answered the latest reAssignCheck.
    /// </summary>
    private bool[] player_reassigner;

    private MainMenuController menu_controller;
    private SoundManager sound;
    private LanguageManager lm;

    private bool gotData;
    private LanManager lan;


    void Awake()
    {
        // Keeping this object alive is what lets OnLevelWasLoaded run here for the menu and game
        // scenes.
        DontDestroyOnLoad(transform.gameObject);
        Screen.sleepTimeout=SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;

        sound=gameObject.GetComponent<SoundManager>();

        lm = LanguageManager.Instance;

        // Spanish systems get "es" and any other language gets "en".
        if (lm.GetSystemLanguageEnglishName()=="Spanish") {lm.ChangeLanguage("es");}
        else{lm.ChangeLanguage("en");}
        
        
    }

    void Start()
    {
        // When the menu arrives as build index 1, OnLevelWasLoaded calls initialize.
        Application.LoadLevelAsync("menu");
    }

    void Update()
    {
        if(mode=="changeLevelComplete"){
            // Sent every frame until setMode or the host switches mode to "game"; the host ignores
            // duplicates once it is already in "game".
            GetComponent<NetworkView>().RPC("changeLevelComplete", RPCMode.AllBuffered,my_player_id);
        }else if(mode=="lobby"){

            if (lan != null && lan._isSearching)
            {
                refreshing = true;
            }
            else
            {
                // A search that ended after reaching full progress, while this object was
                // refreshing, counts as a finished scan, so results are processed once on the same
                // frame.
                if(refreshing && lan._percentSearching >= 1)
                {
                    gotData = true;
                }

                refreshing = false;

                if(menu_controller!=null) menu_controller.find_button.transform.Find("Text").GetComponent<Text>().text=lm.GetTextValue("find_games");
            }

            if (gotData)
            {
                gotData = false;
                processReceivedData();
            }
        }

    }

    //initializes the network, variables and game controllers
    public void initialize()
    {
        // Called after every return to the menu, so any previous LAN client and server are closed
        // before a new scanner is made.
        menu_controller=GameObject.Find("MainMenuController").GetComponent<MainMenuController>();


        if (lan != null)
        {
            lan.CloseClient();
            lan.CloseServer();
        }
        lan = new LanManager();
        lan.ScanHost();

        connected=false;
        ready=false;
        mode="lobby";
        refreshing=false;
        gotData=false;

        // player_count starts at 0 and OnServerInitialized or updatePlayerCount raise it.
        player_count=0;
        players_info=new Hashtable[4];
        players_info[0]=new Hashtable();
        players_info[1]=new Hashtable();
        players_info[2]=new Hashtable();
        players_info[3]=new Hashtable();

        players_info[0]["ready"]=false;
        players_info[1]["ready"]=false;
        players_info[2]["ready"]=false;
        players_info[3]["ready"]=false;

        
        players_loaded=new bool[4];
        local_player_positions=new int[4];

        //reordering
        local_player_positions[0]=9;
        local_player_positions[1]=9;
        local_player_positions[2]=9;
        local_player_positions[3]=9;

        //game name
        gameName = "SuperMixRoom" + Random.Range(0,1000);

        //activate menu
        menu_controller.menu.SetActive(true);
    }

    //this method is called  when a new slot is selected to check if the room is ready to start
    public void slotChanged(){
        // Only the host acts on the result: it broadcasts placement once every slot is set and
        // shows the start button only then.
        ready=checkReady();
        if(Network.isServer){
            if(ready) sendPlayerPlacement();
            menu_controller.start_button.SetActive(ready);
        }
    }

    //returns true if all the slots are set
    private bool checkReady(){
        // Counts set slots among 0..player_count-1; with zero players it returns true.
        int set=0;
        for(int i=0;i<player_count;i++){

            if(GameObject.Find("PlayerSlot_"+i).GetComponent<SlotScript>().set){
                set++;
            }
        }
        if(set==player_count){
            return true;
        }else{
            return false;
        }
    }


    //START SERVER
    //-------------------------------------------------------------------------
    public void StartServer()
    {
        // Three connections plus the host make four players, without NAT; port 12345 matches the
        // port given to every discovered host.
        NetworkConnectionError error = Network.InitializeServer(3, 12345, false);
        

        lan.CloseClient();
        // The game is only announced over LAN if the server started without error.
        if(error == NetworkConnectionError.NoError) lan.StartServer(localPort, gameName);

        menu_controller.conn_error.SetActive(false);
        menu_controller.no_games_found.SetActive(false);
        sound.pop();
        
    }


    //RECEIVED LAN DATA
    //-------------------------------------------------------------------------
    private void processReceivedData()
    {
        Debug.Log("processing");
        List<HostData> hosts = new List<HostData>();

        // Each reply is "name|count", e.g. "SuperMixRoom42|2" becomes game name SuperMixRoom42
        // with 2 connected players; replies with no details, too few fields or a non-numeric count
        // are skipped.
        for (int i = 0; i < lan._addresses.Count; i++)
        {
            if (lan._details[i] == null) continue;

            string[] data = lan._details[i].Split('|');

            int connectedPlayers;
            if (data.Length < 2 || !int.TryParse(data[1], out connectedPlayers)) continue;

            HostData hd = new HostData();

            hd.gameType = typeName;
            hd.ip = new string[] { lan._addresses[i] };

            hd.gameName = data[0];
            hd.connectedPlayers = connectedPlayers;
            hd.passwordProtected=false;
            hd.playerLimit=4;
            hd.port=12345;
            hd.useNat=false;


            hosts.Add(hd);
        }
        hostList = hosts.ToArray();
        updateGameList();
    }

    //FIND SERVERS
    //-------------------------------------------------------------------------
    public void RefreshHostList()
    {
        // The refreshing flag blocks overlapping scans; Update clears it once the LAN search
        // stops.
        if (!refreshing)
        {
            lan.StartClient(localPort);
            StartCoroutine(lan.SendPing(localPort));
            refreshing = true;

            menu_controller.conn_error.SetActive(false);
            menu_controller.no_games_found.SetActive(false);

            menu_controller.find_button.transform.Find("Text").GetComponent<Text>().text=lm.GetTextValue("finding_games");
            sound.pop();
        }
    }

    public void cleanGameList(){
        foreach (Transform child in menu_controller.game_list_content.transform) {
            GameObject.Destroy(child.gameObject);
        }
    }

    //update the game list in the ui
    private void updateGameList()
    {
        // The list is rebuilt from scratch each time so stale hosts disappear.
        cleanGameList();
        

        for (int i = 0; i < hostList.Length; i++)
        {

            // Buttons are 82 units tall: with three hosts they sit at y 0, -82 and -164 and the
            // content height grows to 246.
            float yOffset = i*82;

            GameObject new_game=(GameObject)Instantiate(menu_controller.join_button,new Vector3(0,-yOffset,0),Quaternion.identity);

            new_game.transform.SetParent(menu_controller.game_list_content.transform,false);
            menu_controller.game_list_content.GetComponent<RectTransform>().sizeDelta=new Vector2(1,(i+1)*82);

            new_game.transform.Find("Text").GetComponent<Text>().text=hostList[i].gameName;
            new_game.GetComponent<JoinButtonScript>().game_index=i;

            Debug.Log(hostList[new_game.GetComponent<JoinButtonScript>().game_index].ToString());

            // The listener reads the index stored on the button, so a click joins the host at that
            // position in the current hostList.
            new_game.GetComponent<Button>().onClick.AddListener(() => { 
                JoinServer(hostList[new_game.GetComponent<JoinButtonScript>().game_index],new_game); 
            });
        } 
    }
    
    //joins with the selected host
    public void JoinServer(HostData hostData,GameObject butt)
    {
        // joining blocks repeat clicks until OnConnectedToServer or OnFailedToConnect clears it.
        if(!joining){
            Debug.Log("joining "+hostData.ip[0]+" "+hostData.port);
            Network.Connect(hostData.ip[0], hostData.port);
            joining = true;

            menu_controller.conn_error.SetActive(false);
            menu_controller.no_games_found.SetActive(false);

            butt.transform.Find("Text").GetComponent<Text>().text=lm.GetTextValue("joining");
            sound.pop();
        }
        

        
    }

    

    void OnServerInitialized()
    {
        // The host claims id 0 because player_count is still 0 here.
        my_player_id=player_count;
        player_count++;
        menu_controller.avatars[my_player_id].SetActive(true);
        players_info[my_player_id]["ip"]=Network.player.ipAddress;
        showLobby();
        connected = true;


        // The host no longer needs to scan once its server is up.
        lan.CloseClient();

    }

    void OnConnectedToServer()
    {
        hideMenu();
        connected = true;
        joining = false;
    }


    //new player connected (server-side)
    void OnPlayerConnected(NetworkPlayer player)
    {
       if(Network.isServer){
            // The joiner receives the count before it is incremented, so the first joiner becomes
            // id 1; buffering lets late joiners replay it.
            GetComponent<NetworkView>().RPC("setID", RPCMode.OthersBuffered, player_count, player);
            players_info[player_count]["ip"]=player.ipAddress;

            menu_controller.avatars[player_count].SetActive(true);

            player_count++;
            GetComponent<NetworkView>().RPC("updatePlayerCount", RPCMode.OthersBuffered, player_count);
            showLobby();
       }

        Debug.Log("Player "+player_count+" connected from "+player.ipAddress+":"+player);
    }




    //player disconnected
    void OnPlayerDisconnected(NetworkPlayer player)
    {

        if(Network.isServer){
            Network.RemoveRPCs(player);
            Network.DestroyPlayerObjects(player);
           
            // Ids above the leaver are fixed later by reAssignPlayers, which the lobby redraw does
            // not wait for.
            player_count--;
            showLobby();
            StartCoroutine(reAssignPlayers());
        }
        

    }

    //reassign player ids when someone disconnects
    private IEnumerator reAssignPlayers(){
        
        // Clearing the flags before asking every peer to report means only players still present
        // are counted.
        player_reassigner=new bool[4];
        GetComponent<NetworkView>().RPC("reAssignCheck", RPCMode.AllBuffered);

        int last_active=0;
        bool done;

        do{
            done=true;

            int active_players=0;
            for(int i=0;i<4;i++){
                if(player_reassigner[i]){
                    active_players++;
                    last_active=i;
                }
            }

            // Until as many ids answer as there are players, the loop waits another frame.
            if(active_players==player_count){//if all players are responsive

                // Starting at 2 means id 1 is never moved into slot 0. E.g. with ids 0, 1 and 3
                // answering after id 2 left, id 3 is told to become 2, and the next frame sees no
                // gap and ends.
                for(int i=2;i<=last_active;i++){
                    if(player_reassigner[i] && !player_reassigner[i-1]){
                        done=false;
                        GetComponent<NetworkView>().RPC("reAssignMe", RPCMode.OthersBuffered,i);
                        player_reassigner[i]=false;
                        player_reassigner[i-1]=true;
                    }
                }
            }else{//some players might be dropped
                done=false;
            }
            Debug.Log("done: "+done+" ap: "+active_players+" pra: "+player_reassigner[0]+"_"+player_reassigner[1]+"_"+player_reassigner[2]+"_"+player_reassigner[3]);
            yield return null;
        }while(!done);

        // Avatars follow the final occupancy flags, not player_count.
        menu_controller.avatars[0].SetActive(player_reassigner[0]);
        menu_controller.avatars[1].SetActive(player_reassigner[1]);
        menu_controller.avatars[2].SetActive(player_reassigner[2]);
        menu_controller.avatars[3].SetActive(player_reassigner[3]);


    }

    void OnLevelWasLoaded( int level )
    {
        // Build index 1 resets networking and the lobby; any other scene, when connected, resumes
        // the messaging paused by changeLevel and starts load reporting.
        if(level==1){

            if(connected){
                Network.Disconnect();
            }
            initialize();

        }else if(connected){
            Network.isMessageQueueRunning = true;
            Network.SetSendingEnabled(0,true);
            mode="changeLevelComplete";
        }
    }

    //hide the menu
    private void hideMenu()
    {
        StartCoroutine(menu_controller.switchToLobbyClient());
    }

    //show the lobby screen
    private void showLobby(){
        if(menu_controller!=null){
            sound.pop();
            // Slot positions are reset to 9 whenever lobby membership changes, so the host must
            // place players again.
            local_player_positions=new int[4];
            //reordering
            local_player_positions[0]=9;
            local_player_positions[1]=9;
            local_player_positions[2]=9;
            local_player_positions[3]=9;

            for(int i=0;i<4;i++){
                menu_controller.boards[i].SetActive(false);
            }

            // Only the board for the current player count is shown, so player_count must be at
            // least 1 here.
            menu_controller.boards[player_count-1].SetActive(true);
            menu_controller.boards[player_count-1].transform.Find("Canvas").Find("GameName").GetComponent<Text>().text=gameName;
            menu_controller.start_button.SetActive(false);

            menu_controller.avatars[0].transform.position=menu_controller.avatar_positions[0];
            menu_controller.avatars[1].transform.position=menu_controller.avatar_positions[1];
            menu_controller.avatars[2].transform.position=menu_controller.avatar_positions[2];
            menu_controller.avatars[3].transform.position=menu_controller.avatar_positions[3];


        }
    }

    private void sendPlayerPlacement(){

        // AllBuffered applies the placement on the host too and replays it to peers that join
        // later.
        GetComponent<NetworkView>().RPC("placePlayers", RPCMode.AllBuffered,local_player_positions[0],local_player_positions[1],local_player_positions[2],local_player_positions[3]);

    }

    public void changeLevelBroadcast(){
        // Sent to all peers, the host included, so every machine loads the same mode with the same
        // settings.
        GetComponent<NetworkView>().RPC("changeLevel",RPCMode.AllBuffered,GlobalManager.current_mode,GlobalManager.current_variant,GlobalManager.current_duration,GlobalManager.GetStringExtras());

    }

    //place players according to the host's board positioning
    [RPC] void placePlayers(int pos_0,int pos_1,int pos_2,int pos_3){
        local_player_positions[0]=pos_0;
        local_player_positions[1]=pos_1;
        local_player_positions[2]=pos_2;
        local_player_positions[3]=pos_3;
    }



    /// <summary>
    /// Every peer answers with its own id; only the host records the answers.
    /// </summary>
    [RPC] void reAssignCheck(){
        GetComponent<NetworkView>().RPC("reAssignResponse", RPCMode.AllBuffered,my_player_id);
    }

    [RPC] void reAssignResponse(int id){
        if(Network.isServer && player_reassigner!=null && id>=0 && id<player_reassigner.Length){
            player_reassigner[id]=true;
        }
    }

    [RPC] void reAssignMe(int id){
        // Only ids 2 and 3 can be shifted. wait_screens is indexed by id minus 1, so the screen
        // moves from the old slot to the new one.
        if(id==my_player_id && id>=2 && id<4){
            menu_controller.wait_screens[id-1].SetActive(false);
            menu_controller.wait_screens[id-2].SetActive(true);
            my_player_id--;
            player_count--;

        }

    }


    [RPC] void showServerAvatar(string id,string ip){

        // Compares NetworkPlayer strings to pick out the peer this message targets.
        if(id.ToString()==Network.player.ToString()){
            menu_controller.avatars[0].SetActive(true);
        }
        
    }

    [RPC] void changeLevel(int cm,int cv,int cd,string ce){

        // Pausing sending and the message queue keeps RPCs from being handled while the scene
        // loads; OnLevelWasLoaded turns both back on.
        Network.SetSendingEnabled(0,false);
        Network.isMessageQueueRunning = false;
        all_players_ready=false;
        players_loaded=new bool[4];

        GlobalManager.current_mode=cm;
        GlobalManager.current_variant=cv;
        GlobalManager.current_duration=cd;
        GlobalManager.SetExtrasFromString(ce);

        // Scene names follow "game_" plus the mode number, e.g. mode 1 loads "game_1".
        Application.LoadLevel("game_"+cm);

        lan.CloseClient();
        lan.CloseServer();

    }
    
    //start the game with no network
    public void EngageSinglePlayer(){
        lan.CloseClient();
        lan.CloseServer();

        // Network messaging is paused in the same way as changeLevel, but no LAN connection stays
        // open and no scene is loaded here.
        Network.SetSendingEnabled(0,false);
        Network.isMessageQueueRunning = false;
        all_players_ready=false;
        players_loaded=new bool[4];
    }

    //when a player connects to the room, the server sends an id
    [RPC] void setID(int id,NetworkPlayer player){

        // Every peer gets this buffered RPC, so only the one whose NetworkPlayer matches takes the
        // id; ids outside 1..3 are ignored.
        if(player.ToString()==Network.player.ToString() && id>=1 && id<4){
            my_player_id=id;
            menu_controller.wait_screens[id-1].SetActive(true);
        }
    }

    [RPC] void updatePlayerCount(int count){
        player_count=count;
    }

    [RPC] void setMode(string m){
        mode=m;
    }
   

    [RPC] void changeLevelComplete(int id){

        // Only the host counts reports, only in a scene whose name starts with "game", before the
        // match starts, and only for ids in range.
        if(Application.loadedLevelName.Substring(0,4)=="game" && Network.isServer && mode!="game" && id>=0 && id<players_loaded.Length){

            players_loaded[id]=true;
            int readyPlayerCount=0;

            for(int i=0;i<player_count;i++){
                if(players_loaded[i]){
                    readyPlayerCount++;
                }
            }

            // Once all player_count ids have reported, the host switches every peer to "game" so
            // they stop sending reports, then starts the controller for mode 0 or 1.
            if(readyPlayerCount==player_count){
                mode="game";
                GetComponent<NetworkView>().RPC("updatePlayerCount", RPCMode.OthersBuffered, player_count);
                GetComponent<NetworkView>().RPC("setMode", RPCMode.OthersBuffered, "game");


                if(GlobalManager.current_mode==0){
                    GameObject.Find("GameMode").GetComponent<FugitiveController>().startGame();
                }else if(GlobalManager.current_mode==1){
                    GameObject.Find("GameMode").GetComponent<BoomController>().startGame();
                }
                
            }
        }
        
    }

    public void reloadMenu(){
        Application.LoadLevel("menu");
    }
    public void reloadMenuAll(){
        // AllBuffered sends the sender back to the menu as well.
        GetComponent<NetworkView>().RPC("reloadMenuRemote",RPCMode.AllBuffered);
    }

    [RPC] public void reloadMenuRemote(){
        Application.LoadLevel("menu");
    }
    void OnFailedToConnect(NetworkConnectionError error)
    {
        Debug.Log("FailedToConnect: "+error.ToString());
        // Both flags are cleared so another scan or join can start.
        refreshing = false;
        joining=false;
        
        menu_controller.conn_error.SetActive(true);
        menu_controller.no_games_found.SetActive(false);
        
        // Clears the host list the same way as cleanGameList.
        foreach (Transform child in menu_controller.game_list_content.transform) {
            GameObject.Destroy(child.gameObject);
        }

    }
}
