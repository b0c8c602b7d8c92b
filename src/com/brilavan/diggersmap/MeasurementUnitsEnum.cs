/*
 * Two unit systems with fixed values: Metric is 0 and Imperial is 1.
 */
namespace com.brilavan.diggersmap
{
    public enum MeasurementUnitsEnum
    {
        Metric = 0,
        Imperial = 1,
    }
}
