namespace SelvaNex
{
    // Which rig Companions.BuildPet draws for a pet.
    public enum PetKind
    {
        Bird,
        Cat,
        Dog,
        Capybara
    }
}
