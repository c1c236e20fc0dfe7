/*
 * Shows and hides the loading spinner while a request or a scene is loading. Kept across scenes;
 * a second one, brought by a later scene, removes itself.
 */
using UnityEngine;

public class LoadingManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _goLoading;

    static LoadingManager _instance = null;
    public static LoadingManager instance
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
        NGUITools.SetActiveSelf(_goLoading, false);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void SetLoading(bool show)
    {
        NGUITools.SetActiveSelf(_goLoading, show);
    }
}
