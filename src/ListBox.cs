using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One box of the hero carousel. ListPositionCtrl moves every box by the same amounts; a box that
/// leaves the controller's bounds wraps to the other end and shows the hero as many places on as
/// there are boxes. When a slide ends the first box centres the boxes if the controller asks for
/// it, and otherwise hands the hero of the box nearest the centre to the controller's selection.
/// Positions are local, along the controller's direction.
/// </summary>
public class ListBox : MonoBehaviour {

    // Its index in ListPositionCtrl.listBoxes.
    public int listBoxID;
    [SerializeField] private Image image = null;

    public int contentID { get; private set; }

    public bool keepSliding { get; set; }

    private int _slidingFramesLeft;
    private Vector3 _slidingDistance_L;
    private Vector3 _slidingDistanceLeft_L;
    private bool _slideFinished;
    private Vector3 _originalLocalScale;

    private ListPositionCtrl ctrl {
        get { return ListPositionCtrl.Instance; }
    }

    private bool horizontal {
        get { return ctrl.direction == ListPositionCtrl.Direction.HORIZONTAL; }
    }

    /// <summary>
    /// The middle box starts at the centre showing the selected hero; a box k steps to the right
    /// (or below) shows the hero k places on (or back).
    /// </summary>
    private void Start() {
        _originalLocalScale = transform.localScale;
        int half = ctrl.listBoxes.Length / 2;
        if (horizontal) {
            transform.localPosition = new Vector3(ctrl.unitPos_L.x * (listBoxID - half), 0f, 0f);
        } else {
            transform.localPosition = new Vector3(0f, ctrl.unitPos_L.y * (half - listBoxID), 0f);
        }
        contentID = WrapContent(ctrl.selected + Mathf.RoundToInt(Axis(transform.localPosition) / Axis(ctrl.unitPos_L)));
        UpdateCrossPosition();
        ShowContent();
    }

    private void Update() {
        if (!keepSliding) {
            return;
        }

        --_slidingFramesLeft;
        if (_slidingFramesLeft <= 0) {
            keepSliding = false;
            // The last frame covers what is left, so button and centring moves land exactly; a
            // free fling just stops.
            if (ctrl.alignToCenter || ctrl.controlByButton) {
                updatePosition(_slidingDistanceLeft_L);
            }
            _slideFinished = true;
            return;
        }

        updatePosition(_slidingDistance_L);
        _slidingDistanceLeft_L -= _slidingDistance_L;
        _slidingDistance_L = Vector3.Lerp(Vector3.zero, _slidingDistanceLeft_L, ctrl.slidingFactor);
    }

    /// <summary>
    /// Every box ends its slide in the same frame; after all of them moved, the first box acts.
    /// </summary>
    private void LateUpdate() {
        if (!_slideFinished) {
            return;
        }
        _slideFinished = false;
        if (ctrl.listBoxes[0] != this) {
            return;
        }

        if (ctrl.needToAlignToCenter) {
            ctrl.alignToCenterSlide();
        } else {
            SelectNearest();
        }
    }

    /// <summary>
    /// Each frame of the slide covers slidingFactor of what is left. A slide still running adds
    /// what it has left, so two quick button presses move two boxes.
    /// </summary>
    public void setSlidingDistance(Vector3 distance, int slidingFrames) {
        if (keepSliding) {
            distance += _slidingDistanceLeft_L;
        }
        keepSliding = true;
        _slidingFramesLeft = slidingFrames;
        _slidingDistanceLeft_L = distance;
        _slidingDistance_L = Vector3.Lerp(Vector3.zero, distance, ctrl.slidingFactor);
    }

    /// <summary>
    /// Slides by unit boxes, right (up) or left (down).
    /// </summary>
    public void unitMove(int unit, bool up_right) {
        Vector2 delta = ctrl.unitPos_L * (up_right ? unit : -unit);
        if (horizontal) {
            setSlidingDistance(new Vector3(delta.x, 0f, 0f), ctrl.slidingFrames);
        } else {
            setSlidingDistance(new Vector3(0f, delta.y, 0f), ctrl.slidingFrames);
        }
    }

    /// <summary>
    /// Moves along the controller's direction only, then wraps: past lower bound + shift the box
    /// moves on by as many steps as there are boxes, past upper bound - shift back by as many.
    /// </summary>
    public void updatePosition(Vector3 deltaPosition_L) {
        if (horizontal) {
            transform.localPosition += new Vector3(deltaPosition_L.x, 0f, 0f);
        } else {
            transform.localPosition += new Vector3(0f, deltaPosition_L.y, 0f);
        }

        int boxes = ctrl.listBoxes.Length;
        float span = Axis(ctrl.unitPos_L) * boxes;
        float lower = Axis(ctrl.lowerBoundPos_L) + Axis(ctrl.shiftBoundPos_L);
        float upper = Axis(ctrl.upperBoundPos_L) - Axis(ctrl.shiftBoundPos_L);
        float position = Axis(transform.localPosition);
        int steps = 0;
        while (position < lower) {
            position += span;
            steps += boxes;
        }
        while (position > upper) {
            position -= span;
            steps -= boxes;
        }
        if (steps != 0) {
            SetAxis(position);
            contentID = WrapContent(contentID + steps);
            ShowContent();
        }
        UpdateCrossPosition();
    }

    private void SelectNearest() {
        ListBox nearest = this;
        foreach (ListBox box in ctrl.listBoxes) {
            if (Mathf.Abs(Axis(box.transform.localPosition)) < Mathf.Abs(Axis(nearest.transform.localPosition))) {
                nearest = box;
            }
        }
        if (nearest.contentID != ctrl.selected) {
            ctrl.ManageSelected(nearest.contentID - ctrl.selected);
        }
    }

    /// <summary>
    /// The other coordinate bends the row by angularity, and boxes grow by up to scaleFactor
    /// toward the centre.
    /// </summary>
    private void UpdateCrossPosition() {
        float position = Axis(transform.localPosition);
        float upper = Axis(ctrl.upperBoundPos_L);
        Vector3 local = transform.localPosition;
        if (horizontal) {
            local.y = ctrl.canvasMaxPos_L.y * ctrl.angularity * Mathf.Cos(position / upper * Mathf.PI / 2f);
        } else {
            local.x = ctrl.canvasMaxPos_L.x * ctrl.angularity * Mathf.Cos(position / upper * Mathf.PI / 2f);
        }
        transform.localPosition = local;
        transform.localScale = _originalLocalScale * (1f + ctrl.scaleFactor * Mathf.Clamp01(1f - Mathf.Abs(position) / upper));
    }

    private void ShowContent() {
        image.sprite = Singleton<HeroPreferences>.Instance.heroSettings[contentID].image;
    }

    private int WrapContent(int content) {
        int length = ListBank.Instance.getListLength();
        return ((content % length) + length) % length;
    }

    private float Axis(Vector3 v) {
        return horizontal ? v.x : v.y;
    }

    private void SetAxis(float value) {
        Vector3 local = transform.localPosition;
        if (horizontal) {
            local.x = value;
        } else {
            local.y = value;
        }
        transform.localPosition = local;
    }
}
