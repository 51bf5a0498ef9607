/*
 * Holds a mount name, file name, version number and byte size for saving; Save writes the version
 * as a four-byte int through a BinaryWriter into a MemoryStream created with an eight-byte
 * capacity.
 */
using UnityEngine;
using System.IO;

public class GameSaverSwitch : MonoBehaviour
{

    const string mountName = "ValfarisMechaTherion";

    const string fileName = "MySaveData";

    const int saveDataVersion = 1;

    const int saveDataSize = 8;

    public void Initiate()
    {
    }

    void Save()
    {
        using (MemoryStream eeprom = new MemoryStream(saveDataSize))
        {
            BinaryWriter Writer = new BinaryWriter(eeprom);
            Writer.Write(saveDataVersion);
            eeprom.Close();
            eeprom.GetBuffer();
        }
    }
}
