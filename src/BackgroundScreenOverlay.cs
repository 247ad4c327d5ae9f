/*
 * Hides every active, rendered peg at start, then, when the board enters RevealBoard, slides this
 * overlay to local y 0 and reveals pegs one at a time as the sprite's bottom edge passes them.
 * _hiddenPegs is sorted highest first, so each update only needs to check the front of the list.
 * When the slide finishes, any pegs still hidden are shown and the board manager is told the
 * reveal is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundScreenOverlay : MonoBehaviour
{
  public float slideInTime = 0;
  public GameObject sprite;
  public float startYPosition = 0;

  Transform _spriteTransform;
  float _spriteHalfHeight;
  List<Peg> _hiddenPegs = new List<Peg>();

  void Start()
  {
    Managers.boardManager.OnStateChanged += OnBoardStateChanged;

    Vector3 localPos = transform.localPosition;
    localPos.y = startYPosition;
    transform.localPosition = localPos;

    Setup();
  }

  void Setup()
  {
    _spriteTransform = sprite.transform;

    // Half the box collider height in world units, scaled by the x component of lossyScale.
    _spriteHalfHeight = sprite.GetComponent<BoxCollider>().size.y * 0.5f * _spriteTransform.lossyScale.x;

    GatherPegs();
  }

  void GatherPegs()
  {
    foreach(Peg peg in Managers.pegManager.allPegsAndBricks) {
      GameObject pegObj = peg.gameObject;
      if(pegObj.activeSelf) {
        Renderer pegRenderer = pegObj.GetComponent<Renderer>();
        if(pegRenderer.enabled) {
          _hiddenPegs.Add(peg);
          peg.SetVisible(false);
        }
      }
    }

    // Descending y order, so the list front holds the topmost hidden peg.
    _hiddenPegs.Sort((a, b) =>
    {
      float aY = a.transform.position.y;
      float bY = b.transform.position.y;
      if(aY > bY) {
        return -1;
      } else if(bY > aY) {
        return 1;
      } else {
        return 0;
      }
    });
  }

  void OnBoardStateChanged(BoardManager.State currentState)
  {
    if(currentState == BoardManager.State.RevealBoard) {
      Setup();
      DoSlideIn();
    }
  }

  void DoSlideIn()
  {
    Hashtable params_ = new Hashtable();
    params_.Add("y", 0f);
    params_.Add("islocal", true);
    params_.Add("time", slideInTime);
    params_.Add("easetype", iTween.EaseType.easeOutCubic);
    params_.Add("onupdate", "SlideInUpdate");
    params_.Add("onupdatetarget", gameObject);
    params_.Add("oncomplete", "SlideInComplete");
    params_.Add("oncompletetarget", gameObject);
    iTween.MoveTo(gameObject, params_);
  }

  private void SlideInUpdate()
  {
    // World y of the sprite's bottom edge.
    float slideYPos = _spriteTransform.position.y - _spriteHalfHeight;
    // Because the list is sorted, the loop stops at the first peg below the edge; with the edge at
    // 2.0, pegs at 3.1 and 2.4 are revealed and one at 1.8 stops the loop.
    while(_hiddenPegs.Count > 0) {
      Peg peg = _hiddenPegs[0];
      if(peg.transform.position.y > slideYPos) {
        peg.SetVisible(true);
        peg.SpawnPulse(false);
        _hiddenPegs.RemoveAt(0);
      } else {
        break;
      }
    }
  }

  void SlideInComplete()
  {
    // Reveals pegs the edge never passed, such as those below its final position.
    foreach(Peg peg in _hiddenPegs) {
      peg.SetVisible(true);
      peg.SpawnPulse(false);
    }
    _hiddenPegs.Clear();

    Managers.boardManager.BoardRevealComplete();
  }
}
