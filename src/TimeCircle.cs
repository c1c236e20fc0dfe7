/*
 * The answer countdown of the battle screen. Init sets the seconds and resets the clock, Begin
 * starts it, Stop holds it. While running, passTime grows by Time.deltaTime up to the set seconds
 * and the label shows the whole seconds left.
 */
using UnityEngine;

public class TimeCircle : MonoBehaviour
{
    /// <summary>
    /// Seconds gone since Begin.
    /// </summary>
    public float passTime;

    private float _totalTime;
    private bool _running;
    private UILabel _label;

    public void Init(int seconds)
    {
        _totalTime = seconds;
        passTime = 0f;
        _running = false;
        UpdateLabel();
    }

    public void Begin()
    {
        _running = true;
    }

    public void Stop()
    {
        _running = false;
    }

    void Update()
    {
        if (!_running)
        {
            return;
        }

        passTime += Time.deltaTime;
        if (passTime >= _totalTime)
        {
            passTime = _totalTime;
            _running = false;
        }
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (_label == null)
        {
            _label = GetComponentInChildren<UILabel>();
        }
        if (_label != null)
        {
            _label.text = Mathf.CeilToInt(_totalTime - passTime).ToString();
        }
    }
}
