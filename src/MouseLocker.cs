/*
 * Blocks taps on the screens while something must finish first: a full-screen blocker is shown
 * while locked. A lock may name its owner (the tutorial locks as "Tutorial"); an unlock naming
 * another owner leaves that lock in place, while an unlock without an owner always unlocks.
 * Kept across scenes; a second one, brought by a later scene, removes itself.
 */
using UnityEngine;

public class MouseLocker : MonoBehaviour
{
    [SerializeField]
    private GameObject _goLocker;

    private bool _locked = false;
    private string _owner = string.Empty;

    static MouseLocker _instance = null;
    public static MouseLocker instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        NGUITools.SetActiveSelf(_goLocker, false);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void SetMouseLock(bool locked)
    {
        SetMouseLock(locked, string.Empty);
    }

    public void SetMouseLock(bool locked, string owner)
    {
        if (locked)
        {
            // A lock already held keeps its owner.
            if (!_locked)
            {
                _owner = owner;
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(owner) && owner != _owner)
            {
                return;
            }
            _owner = string.Empty;
        }
        _locked = locked;
        NGUITools.SetActiveSelf(_goLocker, locked);
    }
}
