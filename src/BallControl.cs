/*
 * Drives the player ball. Once started, it moves forward at a fixed speed each physics step, mouse
 * drags push it sideways and forward through its Rigidbody, and a hit on a block of another colour
 * ends the run. IngameManager calls Init once, StartPlay when play begins, and BallUpdate from its
 * FixedUpdate. ResetBall and ContinueBall put the ball back at the start or at a given z. GameOver
 * stops input and halves the forward speed. The play and gameOver flags, the drag start point and
 * the last computed force are shared across these calls, and a mouse release applies that last
 * force as a throw.
 */
using UnityEngine;

/// <summary>
/// 공이 사실 공은 아니고 럭비공 모양
/// 그리고 그 공에 대한 조정하는 스크립트
/// </summary>
public class BallControl : MonoBehaviour {

    /// <summary>
    /// Cached in Init, and ResetBall and ContinueBall use it, so Init must run before either of
    /// them.
    /// </summary>
    private Rigidbody rig;

    /// <summary>
    /// Last force computed while dragging; a mouse release reuses it as the throw, and reset or
    /// continue clears it to zero.
    /// </summary>
    private Vector3 moveForce = Vector3.zero;

    /// <summary>
    /// Screen position where the current drag step began; it is re-read every held frame, so each
    /// force measures only that step's movement.
    /// </summary>
    private Vector3 beginPos;
    private Vector3 movePos;

    /// <summary>
    /// Limit on each axis of the drag force, in either direction.
    /// </summary>
    public float maxPower = 25;

    /// <summary>
    /// Half-width of the allowed x range; Init replaces it with the manager's value.
    /// </summary>
    private float xMaximum = 12;


    /// <summary>
    /// 은신처 모드
    /// </summary>
    public bool noDead;

    /// <summary>
    /// 본인의 이동속도
    /// </summary>
    private float baseSpeed;

    public GameObject particle;
    

    /// <summary>
    /// 시작 포지션 값
    /// </summary>
    private Vector3 startPosition;

    /// <summary>
    /// gameOver blocks input and collision handling, while play gates all movement in BallUpdate.
    /// </summary>
    private bool gameOver;
    private bool play;

    public float moveDrag;
    public float throwDrag;

    /// <summary>
    /// Set to WHITE in Init; a collision with a block whose colour differs ends the run.
    /// </summary>
    private COLOR_TYPE color;

    public void Init()
    {
        gameObject.SetActive(true);
        rig = GetComponent<Rigidbody>();
        particle.SetActive(false);
        xMaximum = IngameManager.Instance.xMaximum;
        baseSpeed = IngameManager.Instance.baseSpeed;
        startPosition = rig.transform.position;
        gameOver = false;
        play = false;
        color = COLOR_TYPE.WHITE;
    }

    /// <summary>
    /// 플레이 시작을 시켜주는 부분.
    /// </summary>
    public void StartPlay()
    {
        play = true;
        // Seeding beginPos here makes the first held frame measure the drag from the moment play
        // starts rather than from an old point.
        beginPos = Input.mousePosition;
        particle.SetActive(true);
    }

    /// <summary>
    /// 프레임 마다 조정.
    /// </summary>
    public void BallUpdate()
    {
        if (!play) { return; }
        // Forward travel is applied to the transform directly, separate from the physics forces
        // added by drags.
        rig.transform.Translate(Vector3.forward * baseSpeed * Time.deltaTime);
        MouseUpdate();
    }

    /// <summary>
    /// 마우스 입력에 대한 물리력 체크.
    /// </summary>
    private void MouseUpdate()
    {
        if (gameOver) { return; }

        if (Input.GetMouseButtonDown(0))
        {
            beginPos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // On release, the ball switches to throwDrag and receives the last drag force once.
            rig.drag = throwDrag;
            rig.AddForce(moveForce, ForceMode.Force);
        }
        else if (Input.GetMouseButton(0))
        {
            rig.drag = moveDrag * 3;
            movePos = Input.mousePosition;
            // BallUpdate runs from FixedUpdate, where deltaTime is the fixed step: a 10-pixel
            // rightward move at 0.02 gives x = 10 * 18 * 0.02 = 3.6.
            moveForce = (movePos - beginPos) * 18 * Time.deltaTime;

            // The force applies only inside ±xMaximum or when it pushes back toward the centre: at
            // x = 12.5 with xMaximum 12, a rightward drag is dropped but a leftward one applies.
            if ((rig.transform.position.x < xMaximum || moveForce.x < 0) && (rig.transform.position.x > -xMaximum || moveForce.x > 0))
            {
                moveForce.x = Mathf.Clamp(moveForce.x, -maxPower, maxPower);
                // Vertical mouse movement becomes forward force, and y is zeroed so the ball is
                // not lifted; a value of 30 is clamped to 25.
                moveForce.z = Mathf.Clamp(moveForce.y, -maxPower, maxPower);
                moveForce.y = 0;
                rig.AddRelativeForce(moveForce, ForceMode.VelocityChange);
            }

            beginPos = Input.mousePosition;
        }
    }

    /// <summary>
    /// 재시작을 위한 리셋 작업
    /// </summary>
    public void ResetBall()
    {
        particle.SetActive(false);
        baseSpeed = IngameManager.Instance.baseSpeed;
        gameObject.SetActive(true);
        // Velocity and all drag state are zeroed so no leftover force is thrown on the next
        // release.
        rig.velocity = moveForce = movePos = beginPos = Vector3.zero;
        rig.transform.position = startPosition;
        gameOver = false;
        play = false;
    }

    /// <summary>
    /// 컨티뉴를 위한 리셋 작업
    /// </summary>
    public void ContinueBall(float _zPos)
    {
        particle.SetActive(false);
        baseSpeed = IngameManager.Instance.baseSpeed;
        gameObject.SetActive(true);
        rig.velocity = moveForce = movePos = beginPos = Vector3.zero;
        var pos = startPosition;
        pos.z = _zPos;
        rig.transform.position = pos;
        gameOver = false;
        play = false;
    }

    /// <summary>
    /// 게임오버 실행하면 그에대한 리액션 제공.
    /// </summary>
    public void GameOver()
    {
        gameOver = true;
        // Halving slows the ball's drift after death; ResetBall and ContinueBall restore the speed
        // from the manager.
        baseSpeed *= 0.5f;
    }

    /// <summary>
    /// 오브젝트와의 충돌 체크.
    /// </summary>
    private void OnCollisionEnter(Collision _col)
    {
        if (noDead) { return; }
        // Only colliders on objectLayer count, and only once, because the manager's GameOver calls
        // back into this class's GameOver and sets gameOver.
        if(_col.gameObject.layer.Equals(IngameManager.Instance.objectLayer) && !gameOver)
        {
            Util.DebugLog(string.Format("movepower .y : {0}", moveForce.z));

            // The block's colour is looked up through the manager by instance ID; a matching
            // colour lets the ball pass.
            if (color != IngameManager.Instance.GetCollisionColor(_col.gameObject.GetInstanceID()))
            {
                IngameManager.Instance.GameOver(false);
            }
          
        }
    }
}
