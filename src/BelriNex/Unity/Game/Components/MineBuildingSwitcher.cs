/*
 * Moves and scales a mine's fill object between an empty pose and its authored full pose according
 * to a fill level. SetFill picks the target pose and the starting pose. Update eases toward the
 * target with a smoothstep over LerpDuration.
 */
using UnityEngine;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;

namespace BelriNex.Unity.Game.Components
{
  public class MineBuildingSwitcher : MonoBehaviour, IBuildingChangeFill
  {
    public Transform EmptyTransform;
    public GameObject FullFilledShine;
    public float LerpDuration = 1;

    Transform _transform;
    BuildingFill _lastFill;
    bool _inited;
    float _startTime;

    Vector3 _fullPos;
    Vector3 _fullScale;

    Vector3 _startPos;
    Vector3 _startScale;
    Vector3 _endPos;
    Vector3 _endScale;

    public void SetFill(BuildingFill fill)
    {
      // The first call records the authored pose as the full pose and always continues. Later
      // calls skip a repeated fill.
      if (_transform == null)
      {
        _transform = transform;
        _fullPos = _transform.localPosition;
        _fullScale = _transform.localScale;
      }
      else if (_lastFill == fill)
        return;

      _lastFill = fill;
      var d = fill.FillToIndex();

      if (FullFilledShine != null)
        FullFilledShine.SetActive(d >= 3);

      // Index 0 gives 0, 1 gives 0.383 and 2 gives 0.767. Index 3 and above clamp to 1.
      var ratio = Mathf.Clamp01(d / 3.0f + d * 0.05f);

      _endPos = Vector3.Lerp(EmptyTransform.localPosition, _fullPos, ratio);
      _endScale = Vector3.Lerp(EmptyTransform.localScale, _fullScale, ratio);

      _startTime = Time.time;
      if (!_inited)
      {
        _inited = true;
        // Backdating the first start by the full duration makes the first Update jump straight to
        // the target.
        _startTime -= LerpDuration;
      }

      _startPos = _transform.localPosition;
      _startScale = _transform.localScale;

      // For Filled, the pose is updated at once instead of waiting for the next frame.
      if (_lastFill == BuildingFill.Filled)
        Update();
    }

    public void Update()
    {
      if (_startTime != 0)
      {
        var ratio = (Time.time - _startTime)/LerpDuration;
        if (ratio >= 1.0f)
        {
          _transform.localPosition = _endPos;
          _transform.localScale = _endScale;
          _startTime = 0;
        }
        else
        {
          // Smoothstep maps a quarter of the way to 0.156 and halfway to 0.5.
          ratio = ratio*ratio*(3 - 2*ratio);
          _transform.localPosition = Vector3.Lerp(_startPos, _endPos, ratio);
          _transform.localScale = Vector3.Lerp(_startScale, _endScale, ratio);
        }
      }
    }
  }
}
