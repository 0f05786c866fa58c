/*
 * Starts Mirror networking when its scene loads. In ranked mode a server reads its port from a
 * -port command-line argument and starts. A ranked client connects to RegionManager.selectedServer
 * on the static serverPort. In non-ranked mode only a client connects, without changing the port.
 * A ranked server quits once 30 seconds have passed and no SpaceshipController exists.
 */
using Mirror;
using UnityEngine;

public class AutoConnect : MonoBehaviour
{
    public bool isClient;
    public static int serverPort; //The server port

    public bool isRanked;

    public kcp2k.KcpTransport transport;

    float t;

	private void Start()
	{
        if(isRanked)
        {
            string[] args = System.Environment.GetCommandLineArgs ();
            string port = "";

            for (int i = 0; i < args.Length; i++) {
                if (args [i] == "-port") {
                    port = args [i + 1];
                }
            }
            // 7777 is kept when -port is absent or its value is not a valid ushort, because the
            // parse exception is caught and ignored.
            ushort p = 7777;
            try
            {
                p = ushort.Parse(port);
            }
			catch
			{
                
			}
            if(!isClient)
			{
                Debug.Log("Setting port to " + p);
                transport.Port = p;

                NetworkManager.singleton.StartServer();
            }
			else
			{
                NetworkManager.singleton.networkAddress = RegionManager.selectedServer.ip;
                transport.Port = (ushort)serverPort;

                NetworkManager.singleton.StartClient();
            }
            return;
        }

        if (isClient)
		{
            Object.FindObjectOfType<NetworkManager>().networkAddress = RegionManager.selectedServer.ip;
            Object.FindObjectOfType<NetworkManager>().StartClient();
        }

	}

	private void Update()
	{
		if(isRanked && !isClient)
		{
            t += Time.deltaTime;
            // The check starts after 30 seconds and then repeats every frame, since t is never
            // reset.
            if(t > 30)
			{
                if (FindObjectsOfType<SpaceshipController>().Length == 0)
                    Application.Quit();
			}
        }
	}
}
