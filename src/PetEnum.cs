/// <summary>
/// The pets; the value is the pet's id in PetData.txt (rows in id order from 1), in saves and in the "PetName" keys.
/// </summary>
public enum PetEnum
{
    None,
    Pet_Bear,
    Pet_Octopus,
    Pet_Duck,
    Pet_Crocodile,
    Pet_Goat,
    Pet_Joke,
    Pet_Rabbit,
    Pet_Pirate,
    Pet_Anole1,
    Pet_Anole2,
    Pet_Anole3,
    Pet_Anole4,
    Pet_Anole5,
    Pet_ChallengeScore,
    /// <summary>An empty challenge pet slot.</summary>
    Pet_None = None,
}
