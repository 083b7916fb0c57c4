/*
 * Distance transform progress events: Processing 0 and Completed 1.
 */
namespace TMPro
{
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }; 
}
