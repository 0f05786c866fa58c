/*
 * Network behaviour whose Start and Update methods do nothing.
 */
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class NetMan : NetworkBehaviour {
    void Start () {

    }

    void Update () {

    }
}
