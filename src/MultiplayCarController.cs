/// <summary>
/// The opponent's car online: its throttle and steer come from the synced transform
/// (MultiplayTransformInterpolation), so it reads no input of its own.
/// </summary>
public class MultiplayCarController : CarController
{
}
