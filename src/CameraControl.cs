/*
 * Moves the camera forward along world z at the same base speed as the ball, so the two keep their
 * spacing during play. It also offers two coroutines that briefly push the camera forward and
 * twist it for the death effect. IngameManager calls Init, StartPlay, CameraUpdate from
 * FixedUpdate, and ResetCamera or ContinueCamera when a round restarts. GameOver halves the speed
 * in step with the ball.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 카메라에 대한 컨트롤러
/// </summary>
public class CameraControl : MonoBehaviour {

    /// <summary>
    /// Cached in Init; every other method assumes Init has already run.
    /// </summary>
    private Transform tr;
    private float baseSpeed;

    /// <summary>
    /// Position captured at Init and reused as the reset point.
    /// </summary>
    private Vector3 startPosition;

    private float ballSpace;  //카메라 => 공에서 공=>카메라 까지의 공간

    private bool play;

    public void Init()
    {
        tr = GetComponent<Transform>();
        baseSpeed = IngameManager.Instance.baseSpeed;

        ballSpace = Mathf.Abs(IngameManager.Instance.ballCtrl.transform.position.z) + Mathf.Abs(tr.position.z); //공과의 거리.

        startPosition = tr.position;
        play = false;
    }

    /// <summary>
    /// 플레이 시작
    /// </summary>
    public void StartPlay()
    {
        play = true;
    }

    /// <summary>
    /// 카메라 업데이트
    /// </summary>
    public void CameraUpdate()
    {
        if (!play) { return; }
        // Space.World keeps travel along world z even while CameraShake has the camera yawed.
        tr.Translate(Vector3.forward * baseSpeed * Time.deltaTime, Space.World);
    }

    /// <summary>
    /// 재시작을 위한 초기화
    /// </summary>
    public void ResetCamera()
    {
        tr.position = startPosition;
        baseSpeed = IngameManager.Instance.baseSpeed;
        play = false;
    }

    /// <summary>
    /// 컨티뉴를 위한 초기화
    /// </summary>
    public void ContinueCamera(float _zPos)
    {
        // Keeps the start x and y but takes z from the caller, which the manager sets to the
        // ball's z minus the original ball-to-camera gap.
        var pos = startPosition;
        pos.z = _zPos;
        tr.position = pos;
        baseSpeed = IngameManager.Instance.baseSpeed;
        play = false;
    }

    /// <summary>
    /// 게임 오버 리액션 
    /// </summary>
    public void GameOver()
    {
        // Matches the ball's halved speed so the camera keeps pace after death.
        baseSpeed *= 0.5f;
    }

    /// <summary>
    /// 카메라 포지션 흔들기
    /// </summary>
    /// <param name="_amount"></param>
    /// <param name="_duration"></param>
    public IEnumerator CameraPosShake(float _amount, float _duration)
    {
        // Pushes local z forward by a random 0 to _amount, then back, with each leg taking about
        // half of _duration.
        var origin = tr.localPosition;
        var target = origin;
        target.z = origin.z + (Random.value * _amount);
        // t advances by deltaTime over half the duration; with a duration of 0.15, each loop lasts
        // about 0.075 s of scaled time.
        for (float t = 0; t <= 1.0f; t += Time.deltaTime / (_duration * 0.5f))
        {
            tr.localPosition = Vector3.Lerp(tr.localPosition, target, t);
            yield return null;
        }

        for (float t = 0; t <= 1.0f; t += Time.deltaTime / (_duration * 0.5f))
        {
            tr.localPosition = Vector3.Lerp(tr.localPosition, origin, t);
            yield return null;
        }

        // Snaps exactly to the origin after the return loop, which can end short of it.
        transform.localPosition = origin;
    }

    /// <summary>
    /// 카메라 흔들기
    /// </summary>
    /// <param name="_amount"></param>
    /// <param name="_duration"></param>
    /// <returns></returns>
    public IEnumerator CameraShake(float _amount, float _duration)
    {
        // Yaw shake: turns to the target in 40% of _duration and back in 60%.
        var origin = tr.localEulerAngles;
        var angle = origin;
        // Picks -1 or 1 with even odds, so the twist goes left or right at random.
        var dir = Random.Range(0, 2) == 0 ? -1 : 1;
        var target = _amount * dir;
        for (float t = 0; t <= 1.0f; t += Time.deltaTime / (_duration * 0.4f))
        {
            // The target is the absolute angle ±_amount, not an offset added to origin.y.
            angle.y = Mathf.Lerp(origin.y, target, t);
            tr.localEulerAngles = angle;
            yield return null;
        }

        for (float t = 0; t <= 1.0f; t += Time.deltaTime / (_duration * 0.6f))
        {
            angle.y = Mathf.Lerp(target, origin.y, t);
            tr.localEulerAngles = angle;
            yield return null;
        }

        _amount *= 0.5f;
        _duration *= 0.5f;

        // Restores the exact starting rotation after the lerps.
        tr.localEulerAngles = origin;
    }
}
