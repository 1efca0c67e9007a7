/*
 * Drives a scrolling list of ListBox items from mouse or touch drags and, optionally, from
 * buttons. Awake measures half the camera view at canvasDistance in the parent's local units and
 * derives unit, bound and shift sizes from it, exposed through read-only properties. Each frame,
 * Update passes the drag delta in this object's local units to every ListBox. On release,
 * setSlidingEffect gives them a follow-through distance and frame count. Button clicks move every
 * box by one unit and step the selected index, which is passed to the current UI screen.
 */
using UnityEngine;

public class ListPositionCtrl : MonoBehaviour
{

    public enum Direction
    {
        VERTICAL,
        HORIZONTAL
    }

	/// <summary>
	/// Assigned in Awake, so it is null before any instance has woken.
	/// </summary>
	public static ListPositionCtrl Instance;
    public bool controlByButton;
	public bool alignToCenter = false;

    [HideInInspector]
	public bool needToAlignToCenter = false;

    //index: 0 => back, 1 => middle, 2 => front
    public ListBox[] listBoxes;
    public UnityEngine.UI.Button[] buttons;

    public Direction direction;

    //Slider
    public float canvasDistance = 100f;       //hierarchy에서 캔버스를 맨 처음 생성했을 때의 거리, 이정보가 있어야 월드좌표를 알아낼 수 있음
    private Vector2 _canvasMaxPos_L;
    public Vector2 canvasMaxPos_L
    {
        get
        {
            return _canvasMaxPos_L;
        }
    }
    public float divideFactor = 1f;

    private Vector2 _unitPos_L;
    public Vector2 unitPos_L
    {
        get
        {
            return _unitPos_L;
        }
    }

    private Vector2 _lowerBoundPos_L;
    public Vector2 lowerBoundPos_L
    {
        get
        {
            return _lowerBoundPos_L;
        }
    }

    private Vector2 _upperBoundPos_L;
    public Vector2 upperBoundPos_L
    {
        get
        {
            return _upperBoundPos_L;
        }
    }

    //Shift
    //아이템의 shift속도
    //폰 클라이언트에서 손가락에 놀려붙는 느낌 감도임.
    public int slidingFrames = 35;                                    //슬라이딩 끝나기까지의 프레임수
    [Range(0, 1)]
    public float slidingFactor = 0.2f;
    private Vector2 _shiftBoundPos_L;
    public Vector2 shiftBoundPos_L
    {
        get
        {
            return _shiftBoundPos_L;
        }
    }

    [Range (-1, 1)]
    public float angularity = 0.3f;
    public float scaleFactor = 0.4f;      //리스트 아이템의 크기 조절 변수, 0~2까지 권장

    private Vector3 _startInputPos_L;
    private Vector3 _lastInputPos_L;
    private Vector3 _currentInputPos_L;
    private Vector3 _deltaInputPos_L;
    private int _numofSlideFrames;
    bool _isTouchingDevice = true;
	public int selected;
	private Vector2 touchYSpread = Vector2.zero;

	void Awake(){
		Instance = this;
		RectTransform rectT = GetComponent<RectTransform>();
		// Touches only start a drag when their screen y lies strictly between these two values;
		// with offsetMax.y -100 and a height of 600, the band runs from 1434 down to 834.
		touchYSpread.x = 1334f - rectT.offsetMax.y;
		touchYSpread.y = touchYSpread.x - rectT.rect.height;
		Debug.Log (touchYSpread.ToString());
        Debug.Log(Camera.main.gameObject.name.ToString());
		// The difference between the world points of the top-right and bottom-left screen corners
		// at canvasDistance gives the full view size in world units.
		_canvasMaxPos_L = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight, canvasDistance)) - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, canvasDistance));
		// Halving and dividing by the parent's world scale leaves the half-extent in the parent's
		// local units.
		_canvasMaxPos_L = new Vector2(_canvasMaxPos_L.x / (2f * transform.parent.lossyScale.x), _canvasMaxPos_L.y / (2f * transform.parent.lossyScale.y));

		_unitPos_L = _canvasMaxPos_L / divideFactor;
        // The bounds sit one unit beyond the outermost box; with 5 boxes, integer 5/2 is 2, so the
        // bounds are -3 and +3 units.
        _lowerBoundPos_L = _unitPos_L * (-1 * listBoxes.Length / 2 - 1);
        _upperBoundPos_L = _unitPos_L * (listBoxes.Length / 2 + 1);

        _shiftBoundPos_L = _unitPos_L * 0.3f;

        //when make even-element array, _upper,lowerBound and unitPos are different
        if ((listBoxes.Length & 1) == 0)
        {
            // With an even count such as 4, the bounds of -3 and +3 units pull in to -2.5 and
            // +2.5.
            _lowerBoundPos_L += _unitPos_L / 2f;
            _upperBoundPos_L -= _unitPos_L / 2f;
        }

        //can't control position by button
        if (!controlByButton)
        {
            foreach (UnityEngine.UI.Button button in buttons)
                button.gameObject.SetActive(false);
        }

    }

	// Use this for initialization
	void Start ()
	{
        
    }

    // Update is called once per frame
    void Update () {
        // Touch takes precedence; the mouse is read only when no finger is down.
        if (Input.touchCount > 0) storeFingerPosition(); else storeMousePosition();
    }

    void storeMousePosition()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log(Input.mousePosition.ToString());

            // The screen point is projected at canvasDistance and divided per axis by this
            // object's world scale, so every later delta is in local units.
            _lastInputPos_L = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, canvasDistance));
            _lastInputPos_L = divideComponent(_lastInputPos_L, transform.lossyScale);
            _startInputPos_L = _lastInputPos_L;

            _numofSlideFrames = 0;

            // Pressing again cancels any follow-through slide that is still running.
            foreach (ListBox listBox in listBoxes)
                listBox.keepSliding = false;

        }
        else if (Input.GetMouseButton(0))
        {
            _currentInputPos_L = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, canvasDistance));
            _currentInputPos_L = divideComponent(_currentInputPos_L, transform.lossyScale);

            // Only the movement since the previous frame is applied, and _numofSlideFrames counts
            // the drag frames for isFastSliding.
            _deltaInputPos_L = _currentInputPos_L - _lastInputPos_L;

            foreach (ListBox listBox in listBoxes)
                listBox.updatePosition(_deltaInputPos_L);

            _lastInputPos_L = _currentInputPos_L;

            _numofSlideFrames++;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            setSlidingEffect();
        }

    }

    void storeFingerPosition()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                Debug.Log(Input.GetTouch(0).position.ToString());
				// Touches that begin outside the band leave the previous start and last positions
				// in place.
				if (Input.GetTouch(0).position.y < touchYSpread.x)
					if (Input.GetTouch(0).position.y > touchYSpread.y) {
						_lastInputPos_L = Camera.main.ScreenToWorldPoint(new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, canvasDistance));
						_lastInputPos_L = divideComponent (_lastInputPos_L, transform.lossyScale);
						_startInputPos_L = _lastInputPos_L;

						_numofSlideFrames = 0;

						foreach (ListBox listBox in listBoxes)
							listBox.keepSliding = false;
					}
					
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                _currentInputPos_L = Camera.main.ScreenToWorldPoint(new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, canvasDistance));
                _currentInputPos_L = divideComponent(_currentInputPos_L, transform.lossyScale);

                _deltaInputPos_L = _currentInputPos_L - _lastInputPos_L;

                foreach (ListBox listBox in listBoxes)
                    listBox.updatePosition(_deltaInputPos_L);

                _lastInputPos_L = _currentInputPos_L;

                _numofSlideFrames++;

            }else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                setSlidingEffect();
            }
        }
    }


	public void setSlidingEffect()
    {
		// The follow-through uses only the last frame's delta, while the total from press to
		// release decides whether to slide at all and whether the slide is fast.
		Vector3 lastStepSlidingDistance = _deltaInputPos_L;
		Vector3 totalSlidingDistance = _lastInputPos_L - _startInputPos_L;
		bool fastSlideCheck = isFastSliding(_numofSlideFrames, totalSlidingDistance);

		// A tap with no net movement produces no slide.
		if (totalSlidingDistance.magnitude > 0) {
			if(fastSlideCheck){
				lastStepSlidingDistance *= 5;
			}
			// With slidingFrames 35, aligned slides run 17 frames, or 35 when fast, and set the
			// align flag; unaligned slides run 35, or 70 when fast.
			if (alignToCenter) {
				foreach (ListBox listBox in listBoxes)
					listBox.setSlidingDistance (lastStepSlidingDistance, fastSlideCheck ? slidingFrames : slidingFrames / 2);
				needToAlignToCenter = true;
			} else {
				foreach (ListBox listBox in listBoxes)
					listBox.setSlidingDistance (lastStepSlidingDistance, fastSlideCheck ? slidingFrames * 2 : slidingFrames);
			}
		}
    }

    bool isFastSliding(int frames, Vector3 distance)
    {
        // A fast slide needs fewer than 15 drag frames and movement beyond two thirds of the
        // half-extent along the axis; with a half-extent of 300, that is more than 200 units.
        if (frames < 15)
        {
            switch (direction)
            {
                case Direction.HORIZONTAL:
                    if (Mathf.Abs(distance.x) > (_canvasMaxPos_L.x * 2f / 3f))
                        return true;
                    else
                        return false;
                case Direction.VERTICAL:
                    if (Mathf.Abs(distance.y) > (_canvasMaxPos_L.y * 2f / 3f))
                        return true;
                    else
                        return false;
                default:
                    break;
            }
        }
        return false;
    }

    [ContextMenu("alignToCenterSlide")]
    public void alignToCenterSlide()
    {
        // Moves every box by the offset that brings the box nearest the centre to zero, over half
        // the normal frames, and clears the align flag.
        Vector3 lastStepSlidingDistance = findDeltaPositionToCenter();

        foreach (ListBox listBox in listBoxes )
            listBox.setSlidingDistance(lastStepSlidingDistance, slidingFrames/2);
        needToAlignToCenter = false;

    }

    Vector3 findDeltaPositionToCenter()
    {
        // Starting at Infinity lets the first box always win. The strict comparison keeps the
        // earlier box on ties, and with no boxes Infinity is returned.
        float minimalDistance = Mathf.Infinity;

        switch (direction)
        {
            case Direction.VERTICAL:
                foreach (ListBox listBox in listBoxes)
                {
                    // The distance is negated so the result moves that box onto zero; boxes at y
                    // 120 and -40 give (0, 40, 0).
                    float distance = -listBox.transform.localPosition.y;
                    if ( Mathf.Abs(distance) < Mathf.Abs(minimalDistance) )
                    {
                        minimalDistance = distance;
                    }
                }
                return new Vector3(0, minimalDistance, 0);
            case Direction.HORIZONTAL:
                foreach (ListBox listBox in listBoxes)
                {
                    float distance = -listBox.transform.localPosition.x;
                    if (Mathf.Abs(distance) < Mathf.Abs(minimalDistance))
                    {
                        minimalDistance = distance;
                    }
                }
                return new Vector3(minimalDistance, 0, 0);
            default:
                break;
        }
        return Vector3.zero;
    }




    Vector3 divideComponent(Vector3 a, Vector3 b)
    {
        // Divides component by component.
        return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }


    public void nextContent()
    {
        // Every box takes one unit step in the forward sense, and the flag requests a later
        // centring.
        foreach (ListBox box in listBoxes)
            box.unitMove(1, true);
        needToAlignToCenter = true;
    }

    public void lastContent()
    {
        // The same single step as nextContent, but with the flag false.
        foreach (ListBox box in listBoxes)
            box.unitMove(1, false);
        needToAlignToCenter = true;
    }

    public void ClickLeft()
    {
        // Pairs nextContent with a step of -1 in the selection.
        Singleton<AudioManager>.Instance.PlayUiClick();
        this.nextContent();
        this.ManageSelected(-1);
    }

    public void ClickRight()
    {
        // Pairs lastContent with a step of +1 in the selection.
        Singleton<AudioManager> .Instance.PlayUiClick();
        this.lastContent();
        this.ManageSelected(1);
    }

    public void ManageSelected(int sel)
    {
        // The selection is left unchanged when no UiManager instance exists.
        if (Singleton<UiManager>.Instance != null)
        {
            selected += sel;
            // Wraps one step at either end; with a list length of 5, 0 - 1 becomes 4 and 4 + 1
            // becomes 0.
            selected = selected < 0 ? ListBank.Instance.getListLength() - 1 : selected;
            selected = selected == ListBank.Instance.getListLength() ? 0 : selected;

            // The index only reaches the Play or Pub screen, whichever is current.
            if (Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Play)
            {

                Singleton<UiManager>.Instance.screenPlay.SelectHero(selected);
            }
            if (Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Pub)
            {
                Singleton<UiManager>.Instance.screenPub.SelectHero(selected);
            }
        }
    }
}
