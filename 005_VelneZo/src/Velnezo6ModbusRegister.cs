namespace VelneZo
{

}
