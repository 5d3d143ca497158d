namespace DentalConfig
{
}
