namespace Game
{
    public static partial class Scenes
    {
        public static void Menu() { }
        public static void Lobby() { }
        public static void Build() { }
        public static void Solo() { }
        public static void Options() { }
        public static void CommandsScene() { }
    }
}
