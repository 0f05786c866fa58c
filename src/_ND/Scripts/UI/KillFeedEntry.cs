/*
 * One kill feed line. It shows at full opacity for AliveTime seconds and fades out over a further
 * AliveTime seconds. It then deactivates itself, and calling SetEntry again reuses it.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillFeedEntry : MonoBehaviour
{
    float AliveTime = 0;
    public void SetEntry(string text, float aliveTime = 1)
    {
        AliveTime = aliveTime;
        txt.text = text;
        txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 1);
        // Resetting _t restarts the show-then-fade cycle for a reused entry.
        _t = 0;
        gameObject.SetActive(true);
    }

    float _t = 0;
    void Update()
    {
        if (_t < AliveTime)
        {
            _t += Time.deltaTime;
            return;
		}
        if(_t < AliveTime * 2)
		{
            _t += Time.deltaTime;
            // With AliveTime 1, at _t 1.5 progress is 0.5, so alpha is 0.5.
            var progress = (_t - AliveTime) / AliveTime;
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 1 - progress);
            return;
            
		}
        Die();
    }

    public void Die()
	{
        gameObject.SetActive(false);
	}

    public Text txt;
    private void Awake()
    {
        if (txt == null)
            txt = GetComponent<Text>();
    }
}
