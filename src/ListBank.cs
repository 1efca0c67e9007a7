/// <summary>
/// What the carousel lists: the heroes.
/// </summary>
public class ListBank : Singleton<ListBank> {

    public int getListLength() {
        return Singleton<HeroPreferences>.Instance.HeroCount;
    }
}
