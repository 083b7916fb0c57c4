/*
 * Shows a PvE cell as explored or still being explored and, when asked, a question mark that is
 * turned every frame to follow the camera's heading. Init sets the state. For cells over a hill,
 * Update also moves the mark toward the camera and scales it down by (distance - offset) /
 * distance.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveExploringCell : MonoBehaviour
    {
        public GameObject ExploredCell;
        public GameObject ExploringCell;
        public Transform Question;

        private bool _overHill;
        private bool _showQuestion;
        private Transform _cameraTransform;
        private Vector3 _questionScale;

        public float MarkOverHillOffset = 3f;

        public void Init(bool explored, bool overHill, bool showQuestion)
        {
            ExploredCell.SetActive(explored);
            ExploringCell.SetActive(!explored);
            _overHill = overHill;
            _showQuestion = showQuestion;
            // Resets the mark to the cell centre, so a reused cell with overHill false does not
            // keep an old offset.
            Question.localPosition = Vector3.zero;
            Question.gameObject.SetActive(showQuestion);
        }

        public void Update()
        {
            if(!_showQuestion) return;
            if (_cameraTransform == null)
            {
                // The mark's base scale is captured once, together with the camera, so the
                // over-hill scaling always starts from it and does not compound.
                _questionScale = Question.localScale;
                // Camera.main is null when no camera is tagged MainCamera, so it is checked
                // before .transform is read.
                Camera mainCamera = Camera.main;
                _cameraTransform = mainCamera != null ? mainCamera.transform : null;
                if (_cameraTransform == null)
                {
                    // camera not ready yet
                    return;
                }
            }
            Vector3 heading;
            Quaternion rot = _cameraTransform.rotation;
            heading = rot.eulerAngles;
            // Remember rotate back 180
            Quaternion rotateTo = Quaternion.Euler(new Vector3(0, 180 + heading.y, heading.z));


            if (!_overHill)
            {
                Question.rotation = rotateTo;
            }
            else
            {
                // move mark
                Vector3 cellPos = transform.position;
                Vector3 markPos = _cameraTransform.position;
                Vector3 markFromCell = markPos - cellPos;
                // The 0.001 floor avoids dividing by zero when the camera sits on the cell.
                float distance = Mathf.Max(0.001f, markFromCell.magnitude);

                // set mark pos
                Question.localPosition = markFromCell*MarkOverHillOffset/distance;
                Question.rotation = rotateTo;
                // With distance 30 and offset 3, the scale becomes 27/30 = 0.9 of the base, so the
                // mark, now 3 units closer, keeps roughly its apparent size.
                Question.localScale = _questionScale*(distance - MarkOverHillOffset)/distance;
            }
        }
    }
}
