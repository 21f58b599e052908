/*
 * Declares twenty parameterless asynchronous synchronisation operations, each named for one data
 * set, including school details, staff, classes, subjects, assessments, fees, units, items, stock
 * and student sales; none returns a value.
 */
namespace UIApplicationLayer.Processors
{
    public interface IClientServerSynchronise
    {
        Task SynchroniseSchoolDetails();

        Task SynchroniseStaff();

        Task SynchroniseClass();

        Task SynchroniseClassArm();

        Task SynchroniseDepartment();

        Task SynchroniseSubject();
        
        Task SynchroniseStudentSubject();

        Task SynchroniseClassTeacher();

        Task SynchroniseAffective();

        Task SynchronisePsychomotor();

        Task SynchroniseAssessment();

        Task SynchroniseStudentAssessment();

        Task SynchroniseSchoolFees();

        Task SynchroniseStudentFees();

        Task SynchroniseUnits();

        Task SynchroniseUnitConverter();

        Task SynchroniseItems();

        Task SynchroniseStock();

        Task SynchroniseStockBooks();

        Task SynchroniseStudentSales();
    }
}
