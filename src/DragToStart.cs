/*
 * Runs the callback given to SetStartGame as soon as a drag begins on this object. Drag movement
 * itself does nothing, and nothing happens until a callback has been set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragToStart : MonoBehaviour, IDragHandler, IBeginDragHandler
{

    System.Action gameStart;

    public void SetStartGame(System.Action _startGameAction)
    {
        this.gameStart = _startGameAction;
    }

    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (gameStart != null)
        {
            gameStart();
        }
    }
}
