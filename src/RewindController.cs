/*
 * Animates two UI images through the same sprite list, one at 30 frames per second and the other
 * at 36 starting from a later frame, so the two loops drift apart. A static Instance points at the
 * live component from Awake until OnDestroy, and Playing pauses both loops and hides both images.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewindController : MonoBehaviour
{
    [SerializeField] private Image _sprite;
    [SerializeField] private Image _offsetSprite;
    [SerializeField] private Sprite[] _frames;

    private const int FramesPerSecond = 30;
    private const int OffSetFramesPerSecond = 36;

    private float _fps = 1f / FramesPerSecond;
    private float _fps2 = 1f / OffSetFramesPerSecond;
    private float _fpsDelta;
    private float _fpsDelta2;

    private bool _playing = true;
    /// <summary>
    /// Starts at -1 so the first advance shows frame 0; the offset image first shows frame 8, or 0
    /// if there are fewer than 9 frames.
    /// </summary>
    private int _index = -1;
    private int _index2 = 7;

    public static RewindController Instance { get; private set; }
    
    private void Awake ()
    { 
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public bool Playing
    {
        get { return _playing; }
        set 
        { 
            _playing = value;
            
            if (value)
            {
                _fps = 1f / FramesPerSecond;
                _fps2 = 1f / OffSetFramesPerSecond;
            }

            _sprite.enabled = value;
            _offsetSprite.enabled = value;
        }
    }

    private void Update()
    {
        if (!_playing)
            return;

        _fpsDelta += Time.deltaTime;
        _fpsDelta2 += Time.deltaTime;

        UpdateFrame(_fps, ref _fpsDelta, ref _index, ref _sprite);
        UpdateFrame(_fps2, ref _fpsDelta2, ref _index2, ref _offsetSprite);
    }

    /// <summary>
    /// Advances at most one frame per call and carries the leftover time, e.g. at 30 fps (0.0333 s)
    /// a delta of 0.05 shows the next frame and keeps 0.0167.
    /// </summary>
    private void UpdateFrame(float fps, ref float delta, ref int index, ref Image sprite)
    {
        //Check to see if fps seconds are passed
        if (delta < fps)
            return;

        // Reset time frame
        delta = delta - fps;

        // update the animation
        index++;

        // Reset if the animation has completed
        if (index >= _frames.Length)
            index = 0;

        sprite.sprite = _frames[index];
    }
}
