// Blank placeholder: the drunken post effect's art is not written here; only its name is looked up.
Shader "Postal/DrunkenEffects"
{
    SubShader
    {
        Pass { }
    }
}
