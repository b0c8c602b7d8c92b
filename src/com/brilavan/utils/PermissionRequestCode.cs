/*
 * Distinct numeric codes, 175 to 177, that identify each permission request.
 */
namespace com.brilavan.utils
{
    public enum PermissionRequestCode
    {
        EXTERNAL_STORAGE = 175, 
        CAMERA_ACCESS = 176,
        FINE_AND_COURSE_LOCATION = 177,
    }
}
