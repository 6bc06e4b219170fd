/*
 * How the player signed in; kept in PlayerPrefs as its number.
 */
public enum AuthService
{
    FaceBook = 0,
    GooglePlay = 1,
    Email = 2
}
