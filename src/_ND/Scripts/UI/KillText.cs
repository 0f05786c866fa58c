/*
 * Plays a multi-kill banner through a static Show call and counts the streak in DBmanager. Counts
 * above 5 are capped at 5, and counts below 2 show nothing. For 2 to 5 the matching sprite and
 * text appear and the matching DBmanager kill counter goes up by one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KillText : MonoBehaviour {

    static KillText instance;
    public Animator anim;

    public Sprite[] sprites;
    public Image imgKills;
    public TMP_Text txtKills;

    private void Awake()
    {
        instance = this;
    }
    public static void Show(int kills)
    {
        if (instance == null)
        {
            Debug.LogError("No KillText instance was found!");
            return;
		}
        Debug.Log("Showin kills for " + kills);
        // A count of 7 is shown and recorded as a penta kill.
        instance.m_show(kills > 5? 5 : kills);
    }

    void m_show(int kills)
    {
        if (kills < 2)
            return;

        // sprites needs at least four entries: 2 kills uses sprites[0] and 5 uses sprites[3].
        imgKills.sprite = sprites[kills - 2];
        instance.anim.CrossFadeInFixedTime("anim", 0.1f);

        switch(kills)
        {
            default:
                return;
            case 2:
                txtKills.text = "Double Kill!";
                DBmanager.SetDoubleKills(DBmanager.DoubleKills + 1, false);
                break;
            case 3:
                txtKills.text = "Triple Kill!";
                DBmanager.SetTripleKills(DBmanager.TripleKills + 1, false);
                break;
            case 4:
                txtKills.text = "Quad Kill!";
                DBmanager.SetQuadKills(DBmanager.QuadKills + 1, false);
                break;
            case 5:
                txtKills.text = "Penta Kill!";
                DBmanager.SetPentaKills(DBmanager.PentaKills + 1, false);
                break;
        }
	}


}
