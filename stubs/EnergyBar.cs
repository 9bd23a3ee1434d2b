// Stand-in for Energy Bar Toolkit's EnergyBar: the bar's fill from 0 to 1, drawn by nothing.
public class EnergyBar : UnityEngine.MonoBehaviour
{
    public float ValueF = 1;
}
