/*
 * Stores and lists payments, copying fields between Core Payment models and Data Payment entities
 * through a GymDbContext that each instance creates and keeps. Unlike the member and plan
 * services, it implements no Core interface.
 */
using GymManagement.Data.Context;
using GymManagement.Core.Models;

namespace GymManagement.Data.Services;

public class PaymentService
{
    private readonly GymDbContext _context = new GymDbContext();

    public void Add(Payment payment)
    {
        var entity = new Entities.Payment
        {
            MemberId = payment.MemberId,
            Amount = payment.Amount,
            Date = payment.Date,
            Type = payment.Type,
            DurationInMonths = payment.DurationInMonths,
            DurationInDays = payment.DurationInDays
        };

        _context.Payments.Add(entity);
        _context.SaveChanges();
    }

    public IEnumerable<Payment> GetAll()
    {
        // Returns every payment, with no filtering or ordering, as new untracked Core objects.
        return _context.Payments
            .Select(p => new Payment
            {
                Id = p.Id,
                MemberId = p.MemberId,
                Amount = p.Amount,
                Date = p.Date,
                Type = p.Type,
                DurationInMonths = p.DurationInMonths,
                DurationInDays = p.DurationInDays
            })
            .ToList();
    }
}
