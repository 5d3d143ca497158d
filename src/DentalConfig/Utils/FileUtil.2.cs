namespace DentalConfig.Utils
{
}
